/*
 * Finds other running copies of this program, so the app can offer to close them before it
 * starts.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Common.Utils
{
    public static class ProcessUtils
    {
        /// <summary>
        /// Processes with this process's name, except this process itself.
        /// </summary>
        public static List<Process> GetSameProcessInstances()
        {
            Process current = Process.GetCurrentProcess();
            return Process.GetProcessesByName(current.ProcessName).Where(p => p.Id != current.Id).ToList();
        }
    }
}

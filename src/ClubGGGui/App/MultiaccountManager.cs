/*
 * Keeps track of the poker-client instances running on this machine, one per account, and starts
 * new ones the way launcher mode does.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ClubGG.App
{
    public class MultiaccountManager
    {
        public const string CLIENT_PROCESS_NAME = "ClubGG";

        public static MultiaccountManager Instance { get; } = new MultiaccountManager();

        /// <summary>
        /// The process ids of the running client instances.
        /// </summary>
        public List<int> GetAllPids()
        {
            return Process.GetProcessesByName(CLIENT_PROCESS_NAME).Select(p => p.Id).ToList();
        }

        /// <summary>
        /// Runs ClubGG.exe from clientDir with this process's id first and a 540x960 windowed size,
        /// as launcher mode does.
        /// </summary>
        public void StartInstance(string clientDir)
        {
            int selfPid = Process.GetCurrentProcess().Id;
            ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(clientDir, CLIENT_PROCESS_NAME + ".exe"), String.Format("{0} -screen-width 540 -screen-height 960 -screen-fullscreen 0", selfPid));
            startInfo.WorkingDirectory = clientDir;
            Process.Start(startInfo);
        }
    }
}

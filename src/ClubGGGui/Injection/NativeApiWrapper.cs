/*
 * The C API of the converter's native module, which works inside the poker client. The module's
 * library (ConverterModule.dll) is not part of this source; it must lie beside the executable. A
 * pid names one client process, and 0 the module's own default. get_module_state fills a fixed
 * structure, which GetModuleState turns into managed objects for the updater.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ClubGG.Injection
{
    public static class NativeApiWrapper
    {
        private const string MODULE_LIBRARY = "ConverterModule.dll";
        private const int MAX_TABLES = 64;
        private const int TABLE_DESCRIPTION_LENGTH = 256;

        public class ModuleBasicTableState
        {
            public IntPtr hWnd;
            public int nHands;
            public bool isNeedReopen;
            public string tableDescription;
        }

        public class ModuleBasicState
        {
            public int nHandsTotal;
            public int nErrorHands;
            public uint processPid;
            public List<ModuleBasicTableState> tables = new List<ModuleBasicTableState>();
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct NativeTableState
        {
            public IntPtr hWnd;
            public int nHands;
            [MarshalAs(UnmanagedType.I1)]
            public bool isNeedReopen;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = TABLE_DESCRIPTION_LENGTH)]
            public string tableDescription;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct NativeModuleState
        {
            public int nHandsTotal;
            public int nErrorHands;
            public uint processPid;
            public int nTables;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_TABLES)]
            public NativeTableState[] tables;
        }

        [DllImport(MODULE_LIBRARY, CallingConvention = CallingConvention.Cdecl)]
        public static extern int start(int pid);

        [DllImport(MODULE_LIBRARY, CallingConvention = CallingConvention.Cdecl)]
        public static extern int stop(int pid);

        /// <summary>
        /// Above 0 while the module's conversion thread runs for pid.
        /// </summary>
        [DllImport(MODULE_LIBRARY, CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_thread_state(int pid);

        /// <summary>
        /// Returns 0 when the module has no state for pid.
        /// </summary>
        [DllImport(MODULE_LIBRARY, CallingConvention = CallingConvention.Cdecl)]
        private static extern int get_module_state(int pid, out NativeModuleState state);

        /// <summary>
        /// The module's totals and its first nTables tables, or null when it has no state for pid.
        /// </summary>
        public static ModuleBasicState GetModuleState(int pid)
        {
            if (get_module_state(pid, out NativeModuleState native) == 0)
                return null;

            ModuleBasicState state = new ModuleBasicState
            {
                nHandsTotal = native.nHandsTotal,
                nErrorHands = native.nErrorHands,
                processPid = native.processPid
            };
            for (int i = 0; i < native.nTables && i < MAX_TABLES; i++)
            {
                state.tables.Add(new ModuleBasicTableState
                {
                    hWnd = native.tables[i].hWnd,
                    nHands = native.tables[i].nHands,
                    isNeedReopen = native.tables[i].isNeedReopen,
                    tableDescription = native.tables[i].tableDescription
                });
            }
            return state;
        }
    }
}

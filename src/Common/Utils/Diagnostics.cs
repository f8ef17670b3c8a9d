/*
 * Gathers diagnostic text about the PC, the app's folders and its crash history, and writes
 * warnings through the app's Logger. PerformDiagnosticsCheck measures the log folder and the
 * converter output folder. If either is over its limit, it adds a report of busy processes. It
 * always ends by deleting log files older than five days. Hardware details come from WMI lookups
 * driven by the MANAGEMENT_IDS table. GetEventViewerRecords reads .NET Runtime events that mention
 * the app, then writes a marker event so the next call starts after it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Management;

namespace Common.Utils
{

    public static class Diagnostics
    {
        /// <summary>
        /// Relative path, so every log-folder method resolves it against the process's current
        /// directory, not the executable's folder.
        /// </summary>
        private static readonly string LOGS_DIR = "logs\\";
        /// <summary>
        /// Each entry is an anonymous object read back through dynamic in getPCInfo, so a new entry
        /// must use exactly Description, WmiClass and WmiProperty. A wrong Description name throws
        /// outside getPCInfo's try and aborts the whole report. Entries are reported in this order.
        /// </summary>
        private static readonly object[] MANAGEMENT_IDS = new object[] {
            new {Description = "MotherboardModel", WmiClass = "Win32_BaseBoard", WmiProperty = "Model"},
            new {Description = "MotherboardManufacturer", WmiClass = "Win32_BaseBoard", WmiProperty = "Manufacturer"},
            new {Description = "MotherboardName", WmiClass = "Win32_BaseBoard", WmiProperty = "Name"},
            new {Description = "MotherboardSerial", WmiClass = "Win32_BaseBoard", WmiProperty = "SerialNumber"},
            new {Description = "BiosManufacturer", WmiClass = "Win32_BIOS", WmiProperty = "Manufacturer"},
            new {Description = "SMBIOSVersion", WmiClass = "Win32_BIOS", WmiProperty = "SMBIOSBIOSVersion"},
            new {Description = "BiosIdCode", WmiClass = "Win32_BIOS", WmiProperty = "IdentificationCode"},
            new {Description = "BiosSerial", WmiClass = "Win32_BIOS", WmiProperty = "SerialNumber"},
            new {Description = "HDDModel", WmiClass = "Win32_DiskDrive", WmiProperty = "Model"},
            new {Description = "HDDManufacturer", WmiClass = "Win32_DiskDrive", WmiProperty = "Manufacturer"},
            new {Description = "HDDSignature", WmiClass = "Win32_DiskDrive", WmiProperty = "Signature"},
            new {Description = "VideoDriver", WmiClass = "Win32_VideoController", WmiProperty = "DriverVersion"},
            new {Description = "VideoName", WmiClass = "Win32_VideoController", WmiProperty = "Name"},
        };

        /// <summary>
        /// Returns the property from the first instance whose value converts to text, or "" when
        /// the class has no instances or every value is null. An invalid class or a failed query is
        /// not caught here, so it reaches the caller.
        /// </summary>
        private static string getIdentifier(string wmiClass, string wmiProperty)
        {
            string output = "";
            using (ManagementClass managementClass = new ManagementClass(wmiClass))
            {
                using (ManagementObjectCollection instances = managementClass.GetInstances())
                {
                    foreach (ManagementObject managementObject in instances)
                    {
                        if (output == "")
                            try
                            {
                                // A null property value throws here and is swallowed, so the loop
                                // moves on to the next instance, such as a second disk drive.
                                output = managementObject[wmiProperty].ToString();
                                break;
                            }
                            catch { }
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Produces one "Description: value\n" line per table entry. A failing lookup becomes
        /// "HDDModel: Exception: &lt;type&gt;, &lt;message&gt;\n" instead of ending the report, so
        /// one broken WMI class never hides the others.
        /// </summary>
        private static string getPCInfo()
        {
            string result = "";

            foreach (dynamic managementId in MANAGEMENT_IDS)
            {
                string line = string.Format("{0}: ", (object)managementId.Description);
                try
                {
                    line += getIdentifier(managementId.WmiClass, managementId.WmiProperty) + "\n";
                }
                catch (Exception ex)
                {
                    line = line + "Exception: " + ex.GetType().FullName + ", " + ex.Message + "\n";
                }
                result += line;
            }
            return result;
        }

        /// <summary>
        /// Computed on every read, so each access runs all thirteen WMI lookups again.
        /// </summary>
        public static string PCInfo => getPCInfo();

        /// <summary>
        /// Each try stands alone, so a process that denies access to MainModule still reports its
        /// name, memory and CPU times.
        /// </summary>
        private static string buildProcessInfo(Process process)
        {
            string result = "Name: " + process.ProcessName;
            try
            {
                result = result + ", Executable: " + process.MainModule.FileName;
            }
            catch (Exception) { }
            try
            {
                result = result + String.Format(", Mem: {0}, Total time: {1}, User time: {2}", process.WorkingSet64, process.TotalProcessorTime, process.UserProcessorTime);
            }
            catch (Exception) { }
            return result;
        }

        /// <summary>
        /// Lists processes whose CPU share is above 0.2 percent of the whole machine. The raw
        /// counter is summed over all cores, so it is divided by ProcessorCount. For example, a raw
        /// 40 on 8 cores gives 5 and is listed. Every instance costs at least 30 ms, so 200
        /// processes take six seconds or more.
        /// </summary>
        public static string GetProcessLoadList()
        {
            string output = "";
            var category = new PerformanceCounterCategory("Process");
            var instanceNames = category.GetInstanceNames();

            foreach (string instance in instanceNames)
            {
                using (var counter = new PerformanceCounter("Process", "% Processor Time", instance, true))
                {
                    float val = 0;
                    try
                    {
                        // The first NextValue only sets a baseline and returns 0, so a second
                        // reading after the sleep is needed to get a rate.
                        counter.NextValue();
                        System.Threading.Thread.Sleep(30);
                        val = counter.NextValue() / Environment.ProcessorCount;

                        // A process that looks busy in the short 30 ms window is measured again
                        // over 250 ms for a steadier figure. Idle processes skip this extra wait.
                        if (val > 0.01)
                        {
                            System.Threading.Thread.Sleep(250);
                            val = counter.NextValue() / Environment.ProcessorCount;
                        }
                    }
                    catch (Exception) { }

                    // A counter that throws, for example because its process has exited, keeps the
                    // last value it read, which is 0 if none succeeded.
                    if (val > 0.2)
                        output += $"Process: {counter.InstanceName}, Load: {val}\n";
                }
            }
            return output;
        }

        /// <summary>
        /// Adds up file lengths through every subfolder level. An unreadable subfolder throws out
        /// of the whole walk.
        /// </summary>
        public static long GetDirSize(DirectoryInfo dir)
        {
            long size = 0;
            foreach (var item in dir.GetFiles())
            {
                size += item.Length;
            }
            foreach (var item in dir.GetDirectories())
            {
                size += GetDirSize(item);
            }
            return size;
        }

        /// <summary>
        /// A missing folder gives 0 rather than an exception.
        /// </summary>
        public static long GetDirSize(string dir_name)
        {
            long size = 0;
            if (Directory.Exists(dir_name))
            {
                size = GetDirSize(new DirectoryInfo(dir_name));
            }

            return size;
        }

        public static long GetLogsFolderSize()
        {
            long size = 0;

            if (Directory.Exists(LOGS_DIR))
            {
                size = GetDirSize(new DirectoryInfo(LOGS_DIR));
            }

            return size;
        }

        /// <summary>
        /// Counts files at every depth. Folders themselves are not counted.
        /// </summary>
        public static long GetFileCount(DirectoryInfo dir)
        {
            long count = dir.GetFiles().Length;
            foreach (var item in dir.GetDirectories())
            {
                count += GetFileCount(item);
            }

            return count;
        }

        public static long GetFileCount(string dir_name)
        {
            long count = 0;
            if (Directory.Exists(dir_name))
            {
                count = GetFileCount(new DirectoryInfo(dir_name));
            }

            return count;
        }
        public static long GetLogFilesCount()
        {
            long size = 0;

            if (Directory.Exists(LOGS_DIR))
            {
                size = GetFileCount(new DirectoryInfo(LOGS_DIR));
            }

            return size;
        }

        /// <summary>
        /// Collects {Name, Length} for files last written more than age_in_days ago, at any depth.
        /// Both times are UTC, so clock changes do not shift the cut-off. With 5 days, a file 5.5
        /// days old is included and one exactly 5.0 days old is not.
        /// </summary>
        private static List<object> GetOldFiles(DirectoryInfo dir, int age_in_days)
        {
            List<object> old_files = new List<object>();
            foreach (var file in dir.GetFiles())
            {
                if ((DateTime.UtcNow - file.LastWriteTimeUtc).TotalDays > age_in_days)
                    old_files.Add(new { Name = file.FullName, Length = file.Length });
            }
            foreach (var folder in dir.GetDirectories())
            {
                old_files.AddRange(GetOldFiles(folder, age_in_days));
            }
            return old_files;
        }

        private static List<object> GetOldFiles(string dir_name, int age_in_days)
        {
            List<object> old_files = new List<object>();
            if (Directory.Exists(dir_name))
            {
                var dir = new DirectoryInfo(dir_name);
                old_files.AddRange(GetOldFiles(dir, age_in_days));
            }
            return old_files;
        }

        /// <summary>
        /// Deletes log files older than five days. Each failed delete is logged on its own, and the
        /// failures are totalled in one final warning. Empty subfolders are left in place.
        /// </summary>
        public static void CleanLogsDir()
        {
            const int AGE_IN_DAYS = 5;
            var old_files = GetOldFiles(LOGS_DIR, AGE_IN_DAYS);

            var not_deleted_files = new List<object>();

            long deleted_files_total_size = 0;
            long not_deleted_files_total_length = 0;


            foreach (dynamic x in old_files)
            {
                try
                {
                    File.Delete(x.Name);
                    // The length is added only after the delete succeeds, so the total covers
                    // removed bytes only.
                    deleted_files_total_size += (long)x.Length;
                }
                catch (Exception ex)
                {
                    Logger.GetLogger("Diag").WriteWarning(String.Format("Error deleting log file {0} with excepton {1}", (object)x.Name, ex), true, true, "Diagnostics");
                    not_deleted_files.Add(x);
                    not_deleted_files_total_length += (long)x.Length;
                }
            }

            if (not_deleted_files_total_length > 0 || not_deleted_files.Count > 0)
                Logger.GetLogger("Diag").WriteWarning(String.Format("{0} log files of size {1} were not deleted during automatic log cleanup", not_deleted_files.Count, not_deleted_files_total_length), true, true, "Diagnostics");
        }

        /// <summary>
        /// Sizes are measured before CleanLogsDir runs at the end, so the warnings describe the
        /// folder as it was before cleanup.
        /// </summary>
        public static void PerformDiagnosticsCheck(string converter_output_dir)
        {

            long size = GetLogsFolderSize();
            long files_count = GetLogFilesCount();
            bool diagnostic_needed = false;

            // 1024 * 1024 * 1024 is 1,073,741,824 bytes. This still fits in an int, while one more
            // factor of two would overflow.
            if (size > 1024 * 1024 * 1024 || files_count > 150)
            {
                diagnostic_needed = true;
                Logger.GetLogger("Diag").WriteWarning(String.Format("Log folder size is {0} bytes, and log files count is {1} files, this can cause freezes during game", size, files_count), true, true, "Diagnostics");
            }

            long size_conv = Diagnostics.GetDirSize(converter_output_dir);
            long files_count_conv = Diagnostics.GetFileCount(converter_output_dir);

            // Only size triggers this warning. The file count is reported but never tested.
            if (size_conv > 1024 * 1024 * 1024)
            {
                diagnostic_needed = true;
                Logger.GetLogger("Diag").WriteWarning(String.Format("Converted history folder size is {0} bytes, and history files count is {1} files, this can cause freezes during game, please remove old files", size_conv, files_count_conv), true, true, "Diagnostics");
            }

            // The process report runs only when a limit was crossed, because sampling takes
            // several seconds.
            if (diagnostic_needed)
            {
                string processes = "Running processes diagnostic report:\n" + Diagnostics.GetProcessLoadList();
                Logger.GetLogger("Diag").WriteInfo(processes, true, true, "Diagnostics");
            }
            Diagnostics.CleanLogsDir();
        }


        /// <summary>
        /// logName is both the event source for the marker and the provider the marker query looks
        /// for. Without onlyUnsent, or when no marker exists, the search starts three months back.
        /// </summary>
        public static string GetEventViewerRecords(string applicationName, bool onlyUnsent = true)
        {
            string logName = "KH " + applicationName + " CollectReport";

            DateTime timeFrom = DateTime.Now.AddMonths(-3);

            if (onlyUnsent)
            {
                string query = $"*[System/Provider/@Name='{logName}' and System/EventID=1001]";
                using var markerReader = new EventLogReader(new EventLogQuery("Application", PathType.LogName, query));

                EventRecord record = markerReader.ReadEvent();
                while (record != null)
                {
                    // The latest marker wins, because timeFrom only moves forward. Records without
                    // a creation time are ignored.
                    if (record.TimeCreated != null && record.TimeCreated > timeFrom)
                        timeFrom = (DateTime)record.TimeCreated;
                    record.Dispose();
                    record = markerReader.ReadEvent();
                }
            }

            //get all event logs for specified app and from last moment of previous log sending for this app

            string filter = String.Format("*[System/Provider/@Name='{0}' and System/TimeCreated/@SystemTime>='{1:s}']", ".NET Runtime", timeFrom.ToUniversalTime());
            // The filter uses the "s" format in UTC (yyyy-MM-ddTHH:mm:ss) with >=, so an event in
            // the same second as the marker is read again.
            using var eventReader = new EventLogReader(new EventLogQuery("Application", PathType.LogName, filter));

            EventRecord eventInstance = eventReader.ReadEvent();
            string eventsText = "";

            while (eventInstance != null)
            {
                // A record is appended once, at the first of its properties that contains
                // applicationName.
                foreach (EventProperty ep in eventInstance.Properties)
                {
                    string s = ep.Value.ToString();
                    if (s.Contains(applicationName))
                    {
                        eventsText += eventInstance.ToXml() + "\r\n";
                        break;
                    }
                }
                eventInstance.Dispose();
                eventInstance = eventReader.ReadEvent();
            }

            // The marker is written only when something was found. Its creation time becomes the
            // start point for the next onlyUnsent call, whether or not the caller sends the text.
            if (!String.IsNullOrEmpty(eventsText))
            {
                //write to event viewer a new event meaning that error logs for app was sent and next time started reading from a new point
                using var info = new EventLog("Application", Environment.MachineName, logName);
                info.WriteEntry("Error logs for " + applicationName + " have been read successfully", EventLogEntryType.Information, 1001);
            }

            return eventsText;
        }

    }
}

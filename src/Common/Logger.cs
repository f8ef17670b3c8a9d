/*
 * Writes timestamped log lines to per-name text files, with one Logger per name handed out by
 * GetLogger. All loggers of a process share one folder, logs\ followed by the creation time of the
 * first logger, created relative to the current working directory. Each message is filtered by the
 * global level and appended under the logger's lock. It is optionally mirrored to the UI through
 * UILogCallback on the dispatcher and optionally forwarded to LogSender.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;

namespace Common
{
    public sealed class Logger
    {

        public enum LogLevel
        {
            VERBOSE,
            INFO,
            WARNING,
            ERROR
        };

        private string output_file_name;
        private string logger_name;

        /// <summary>
        /// Static, so SetLogLevel affects every logger; with the default INFO, VERBOSE messages are
        /// dropped because VERBOSE comes before INFO in enum order.
        /// </summary>
        private static LogLevel current_log_level = LogLevel.INFO;
        public static Action<string> UILogCallback = null;
        private static string directory_name = null;

        private object file_write_lock = new object();

        private static Dictionary<string, Logger> loggers = new Dictionary<string, Logger>();

        public static void SetLogLevel(LogLevel log_level)
        {
            current_log_level = log_level;
        }

        public static string LogDirectory { get { return directory_name; } }

        private static void InitDirectory()
        {
            // One folder per run, named logs\yyyyMMdd_HHmmss filled with the current time; the
            // path is relative, so it lands under the working directory.
            directory_name = string.Format(@"logs\{0:yyyyMMdd_HHmmss}", DateTime.Now);
            if (!Directory.Exists(directory_name))
            {
                try
                {
                    Directory.CreateDirectory(directory_name);
                }
                catch (Exception exp)
                {
                    // The user sees the failure first, and then the rethrow aborts the Logger
                    // construction.
                    MessageBox.Show("Error \"" + exp.GetType().Name + "\" creating logs output directory \"" + directory_name + "\" with message: \"" + exp.Message + "\", maybe you are trying to start the app without administrator rights?");
                    throw exp;
                }
            }
        }

        private Logger(string logger_name)
        {
            this.logger_name = logger_name;
            if (string.IsNullOrEmpty(directory_name))
            {
                InitDirectory();
            }

            // Only the local parameter gets the underscore, and the field keeps the plain name for
            // UI prefixes. A name Parser gives log_Parser.txt, and an empty name gives log.txt.
            if (!string.IsNullOrEmpty(logger_name))
            {
                logger_name = "_" + logger_name;
            }

            output_file_name = directory_name + @"\log" + logger_name + ".txt";
        }

        public static Logger GetLogger(string logger_name)
        {
            // Names are cached for the whole process, so repeated calls share one instance and
            // therefore one file lock. The lock keeps threads asking at once from making two.
            lock (loggers)
            {
                if (!loggers.ContainsKey(logger_name))
                {
                    loggers[logger_name] = new Logger(logger_name);
                }

                return loggers[logger_name];
            }
        }

        private void WriteLogMessage(string message, LogLevel message_level, bool no_ui = false, bool send = false, string send_category = "Diagnostics")
        {
            string formatted_message = string.Format("{0:G} - {1}: {2}", DateTime.Now, message_level, message);
            if (message_level >= current_log_level)
            {
                lock (file_write_lock)
                {
                    // The file is opened in append mode and closed for each message, so nothing
                    // stays buffered between calls.
                    StreamWriter stream = new StreamWriter(output_file_name, true);
                    stream.WriteLine(formatted_message);
                    stream.Close();
                }
                if (!no_ui && UILogCallback != null)
                {
                    // Invoke is synchronous, so the writing thread waits for the UI; when there is
                    // no running Application, nothing is sent.
                    Application.Current?.Dispatcher.Invoke(UILogCallback, logger_name + " - " + formatted_message + "\r\n");
                }
            }

            // Forwarding ignores the level filter, so even a suppressed VERBOSE message is sent
            // when send is true.
            if (send)
            {
                Common.Utils.LogSender.Instance.AddMessage(formatted_message, send_category);
            }
        }

        public void WriteVerbose(string message, bool no_ui = false, bool send = false, string send_category = "Diagnostics")
        {
            WriteLogMessage(message, LogLevel.VERBOSE, no_ui, send, send_category);
        }

        public void WriteWarning(string message, bool no_ui = false, bool send = false, string send_category = "Diagnostics")
        {
            WriteLogMessage(message, LogLevel.WARNING, no_ui, send, send_category);
        }

        public void WriteError(string message, bool no_ui = false, bool send = false, string send_category = "Diagnostics")
        {
            WriteLogMessage(message, LogLevel.ERROR, no_ui, send, send_category);
        }

        public void WriteInfo(string message, bool no_ui = false, bool send = false, string send_category = "Diagnostics")
        {
            WriteLogMessage(message, LogLevel.INFO, no_ui, send, send_category);
        }
    }
}

/*
 * Serves as the central logging front end. Severity helpers format a message and pass it to
 * AddEntry, which drops entries above the LogLevel threshold. Entries that pass are stamped with
 * the time and the current form. They then go to the platform log writer and, unless write is
 * false, to the log file. Any exception inside AddEntry is swallowed, so logging there cannot
 * disrupt the caller.
 */
using System;
using System.Runtime.CompilerServices;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using Xamarin.Forms;

namespace MiriTro.Managers
{
    public static class LogManager
    {
        static LogManager()
        {
            // An entry passes when its severity's numeric value is at most LogLevel; a lower
            // LogLevel filters more severities out.
            LogLevel = 1000;
        }

        public static int LogLevel { get; set; }

        /// <summary>
        /// With no message given, CallerMemberName supplies the caller's name. Error(ex) called
        /// from a method named Save therefore logs "Save", a line break, then the exception text.
        /// </summary>
        public static void Error(Exception ex, [CallerMemberName] string message = "", bool write = true) => AddEntry(LogSeverities.Error, message + "\r\n" + ex.ToString(), write);
        public static void Error(string message, bool write = true) => AddEntry(LogSeverities.Error, message, write);

        public static void Warning(string message, bool write = true) => AddEntry(LogSeverities.Warning, message, write);

        public static void Info(string message, bool write = true) => AddEntry(LogSeverities.Info, message, write);

        public static void Trace(Exception ex, string message, bool write = true) => AddEntry(LogSeverities.Trace, message + "\r\n" + ex.ToString(), write);
        public static void Trace(string message, bool write = true) => AddEntry(LogSeverities.Trace, message, write);

        private static void AddEntry(LogSeverities severity, string message, bool write)
        {
            try
            {
                if (!ShouldProcessLogs(severity))
                {
                    return;
                }

                // FormName and FormID come from the current form only when it implements
                // IMiriTroForm; otherwise they stay null and 0.
                var logEntry = CreateLogEntry(severity, message, (FormManager.Instance?.CurrentForm as IMiriTroForm)?.MiriTroForm?.MiriTroFormMembers);

                SaveEntry(logEntry, write);
            }
            catch
            {
            }
        }

        private static LogEntry CreateLogEntry(LogSeverities severity, string message, MiriTroFormMembers miriTroFormMembers)
        {
            // Trace messages get a "#TRACE - " prefix so they can be told apart in the output.
            return new LogEntry()
            {
                DateTime = DateTimeOffset.Now,
                Severity = severity,
                Message = (severity == LogSeverities.Trace ? "#TRACE - " : "") + message,
                FormName = miriTroFormMembers?.FormData?.Forms?.English_Form_Name,
                FormID = miriTroFormMembers?.FormID ?? 0
            };
        }

        private static bool ShouldProcessLogs(LogSeverities severity)
        {
            if ((int)severity > LogLevel)
            {
                return false;
            }
            return true;
        }

        private static void SaveEntry(LogEntry logEntry, bool write)
        {
            // Every accepted entry reaches the writer. Passing write as false skips only the log
            // file.
            DependencyService.Get<ILogWriter>(DependencyFetchTarget.GlobalInstance).WriteEntry(logEntry);
            if (write)
            {
                DependencyService.Get<ILogFile>(DependencyFetchTarget.GlobalInstance).AppendEntry(logEntry);
            }
        }

        public static LogContent GetLogContent()
        {
            return DependencyService.Get<ILogFile>(DependencyFetchTarget.GlobalInstance).GetLogContent();
        }

        public static void ClearLogs()
        {
            DependencyService.Get<ILogFile>(DependencyFetchTarget.GlobalInstance).ClearLogs();
        }

        public static long GetCacheSize()
        {
            return DependencyService.Get<ILogFile>(DependencyFetchTarget.GlobalInstance).GetCacheSize();
        }
    }
}

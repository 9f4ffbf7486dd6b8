/*
 * Writes log entries to Android logcat under one fixed tag, picking the logcat level from the
 * entry's severity.
 */
using Android.Util;
using MiriTro.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(ZalreBex.Droid.Services.LogWriter))]


namespace ZalreBex.Droid.Services
{
    public class LogWriter : ILogWriter
    {
        public void WriteEntry(LogEntry logEntry)
        {
            // Trace and Info both go to the info level; a severity value not listed here is not
            // written at all.
            switch (logEntry.Severity)
            {
                case MiriTro.Enumerations.LogSeverities.Trace:
                    Android.Util.Log.Info("LanveRix", logEntry.Message);
                    break;

                case MiriTro.Enumerations.LogSeverities.Warning:
                    Android.Util.Log.Warn("LanveRix", logEntry.Message);
                    break;

                case MiriTro.Enumerations.LogSeverities.Error:
                    Android.Util.Log.Error("LanveRix", logEntry.Message);
                    break;

                case MiriTro.Enumerations.LogSeverities.Info:
                    Android.Util.Log.Info("LanveRix", logEntry.Message);
                    break;
            }
        }
    }
}

using Android.Util;
using MiriTro.Interfaces;


namespace ZalreBex.Droid.Services
{
    public class LogWriter : ILogWriter
    {
        public void WriteEntry(LogEntry logEntry)
        {
            switch (logEntry.Severity)
            {
                case MiriTro.Enumerations.LogSeverities.DEBUG:
                    Android.Util.Log.Info("LanveRix", logEntry.Message);
                    break;

                case MiriTro.Enumerations.LogSeverities.WARN:
                    Android.Util.Log.Warn("LanveRix", logEntry.Message);
                    break;

                case MiriTro.Enumerations.LogSeverities.ERROR:
                    Android.Util.Log.Error("LanveRix", logEntry.Message);
                    break;

                case MiriTro.Enumerations.LogSeverities.INFO:
                    Android.Util.Log.Info("LanveRix", logEntry.Message);
                    break;
            }
        }
    }
}

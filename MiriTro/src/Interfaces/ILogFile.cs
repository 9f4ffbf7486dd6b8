/*
 * Log storage: append entries, read them back, clear them, and report cache size.
 */
namespace MiriTro.Interfaces
{
    public interface ILogFile
    {
        void AppendEntry(LogEntry logEntry);
        LogContent GetLogContent();
        void ClearLogs();
        long GetCacheSize();
    }
}

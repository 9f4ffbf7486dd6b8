/*
 * Single-method sink that writes one LogEntry.
 */
namespace MiriTro.Interfaces
{
    public interface ILogWriter
    {
        void WriteEntry(LogEntry logEntry);
    }
}

/*
 * Log severity levels spaced 1000 apart, from Error up to Trace.
 */
namespace MiriTro.Enumerations
{
    public enum LogSeverities
    {
        Error = 1000,
        Warning = 2000,
        Info = 3000,
        Trace = 4000
    }
}

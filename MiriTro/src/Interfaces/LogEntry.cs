/*
 * A log record holding a message, its severity, its time, and the related form's ID and name.
 */
using System;
using MiriTro.Enumerations;

namespace MiriTro.Interfaces
{
    public class LogEntry
    {
        public DateTimeOffset DateTime { get; set; }
        public LogSeverities Severity { get; set; }
        public string Message { get; set; }
        public int FormID { get; set; }
        public string FormName { get; set; }
    }
}

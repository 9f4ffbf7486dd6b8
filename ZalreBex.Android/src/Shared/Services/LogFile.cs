/*
 * Keeps log entries as JSON lines in a file under the app folder, mirrored by an in-memory list
 * loaded lazily from that file. AppendEntry loads the list, trims it once the file reaches the
 * size limit, then appends one line to both list and file. GetLogContent returns up to five of the
 * oldest entries and removes them, so repeated calls drain the log in order. Every method locks
 * the same object (nested locking is reentrant), and most failures clear the whole log instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZalreBex.Droid.Services;
using MiriTro.Interfaces;
using Newtonsoft.Json;

[assembly: Xamarin.Forms.Dependency(typeof(ZalreBex.Shared.Services.LogFile))]

namespace ZalreBex.Shared.Services
{
    /// <summary>
    /// Inherits AppFolder, Combine and EnsureDirectoryExists from the Android save-and-load
    /// service.
    /// </summary>
    public class LogFile : PlatformSaveAndLoad, ILogFile
    {
        private const string LOG_SUBFOLDER = "logs";
        private const string LOG_FILENAME = "logEntries.json";
        /// <summary>
        /// 102400 bytes; TrimLogs compares the file's length on disk against this.
        /// </summary>
        private const int MAX_ENTRY_FILE_SIZE = 1024 * 100;
        private const int MAX_UPLOAD_LOG_COUNT = 5;

        private readonly string _fullLogFileName;
        private readonly object _lockObj = new object();
        private List<string> _logEntries;

        public LogFile()
        {
            // Creates the logs folder up front so that later appends can write without checking.
            _fullLogFileName = Combine(AppFolder, LOG_SUBFOLDER, LOG_FILENAME);
            EnsureDirectoryExists(_fullLogFileName);
            return;
        }

        public void AppendEntry(LogEntry logEntry)
        {
            lock (_lockObj)
            {
                try
                {
                    if (logEntry == null)
                        return;

                    InitLogEntries();
                    TrimLogs();
                    // Formatting.None keeps each entry on one line, and properties holding default
                    // values are left out.
                    AppendEntryLine(JsonConvert.SerializeObject(logEntry, Formatting.None, new JsonSerializerSettings
                    {
                        DefaultValueHandling = DefaultValueHandling.Ignore
                    }));
                }
                catch (Exception)
                {
                    // Any failure while appending discards the whole log rather than leaving list
                    // and file out of step.
                    ClearLogs();
                }
            }
        }

        public LogContent GetLogContent()
        {
            lock (_lockObj)
            {
                try
                {
                    if (LogFileExists() == false)
                        return null;

                    // The list is not loaded here; until an AppendEntry on this instance has
                    // loaded it, this returns null even if the file has entries.
                    if (_logEntries == null)
                        return null;

                    if (_logEntries.Count == 0)
                        return null;

                    string[] entries = _logEntries.Take(MAX_UPLOAD_LOG_COUNT).ToArray();
                    // Returned entries are removed from list and file. Example: with 12 entries,
                    // the first 5 are returned and 7 remain.
                    TruncateLogs(entries.Length);
                    // TimeStamp is the DateTime of the newest entry in the returned batch.
                    return new LogContent
                    {
                        Content = string.Join(Environment.NewLine, entries),
                        TimeStamp = JsonConvert.DeserializeObject<LogEntry>(entries.Last()).DateTime
                    };
                }
                catch (Exception)
                {
                    ClearLogs();
                    return null;
                }
            }
        }

        public long GetCacheSize()
        {
            lock (_lockObj)
            {
                try
                {
                    // A missing file or any error reports size 0.
                    if (LogFileExists() && File.Exists(_fullLogFileName))
                        return new System.IO.FileInfo(_fullLogFileName).Length;
                }
                catch { }

                return 0;
            }
        }

        public void ClearLogs()
        {
            lock (_lockObj)
            {
                try
                {
                    // The list is emptied but kept non-null, so it is not reloaded from the file
                    // afterwards.
                    _logEntries?.Clear();
                    if (LogFileExists())
                        File.Delete(_fullLogFileName);
                }
                catch (Exception)
                {

                }
            }
        }

        private void InitLogEntries()
        {
            lock (_lockObj)
            {
                if (_logEntries != null)
                    return;

                _logEntries = new List<string>();

                if (LogFileExists() == false)
                    return;

                // Blank lines are skipped so that each list item is one serialized entry.
                string[] output = File.ReadAllLines(_fullLogFileName).Where(l => string.IsNullOrWhiteSpace(l) == false).ToArray();
                if (output.Length == 0)
                    return;

                _logEntries.AddRange(output);
            }
        }

        private void TrimLogs()
        {
            lock (_lockObj)
            {
                // Example: a file at 102400 bytes holding 40 entries drops the oldest 20 and
                // rewrites the file. A single oversized entry clears the log instead.
                if (GetCacheSize() < MAX_ENTRY_FILE_SIZE)
                    return;

                if (_logEntries.Count == 1)
                {
                    ClearLogs();
                    return;
                }

                TruncateLogs(_logEntries.Count / 2);
            }
        }

        private void AppendEntryLine(string entry)
        {
            lock (_lockObj)
            {
                _logEntries.Add(entry);
                File.AppendAllText(_fullLogFileName, entry + Environment.NewLine);
            }
        }

        private void TruncateLogs(int skipCount)
        {
            lock (_lockObj)
            {
                try
                {
                    // Rebuilds the list without the oldest skipCount entries and rewrites the file
                    // to match; a failure clears both.
                    _logEntries = new List<string>(_logEntries.Skip(skipCount));
                    File.WriteAllLines(_fullLogFileName, _logEntries);
                }
                catch
                {
                    ClearLogs();
                }
            }
        }

        private bool LogFileExists()
        {
            lock (_lockObj)
            {
                return File.Exists(_fullLogFileName);
            }
        }
    }
}

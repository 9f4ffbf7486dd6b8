/*
 * Measures wall-clock time from construction to Stop and adds each measured span to a running
 * total per key, kept in a static dictionary. Disposing calls Stop, so a using block times its
 * body, and Stop counts only once per instance. Trace output goes through LogManager only in
 * builds that define LOG_ENABLED.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using MiriTro.Managers;

namespace MiriTro.Utilities
{
    public class StopWatch : IDisposable
    {
        /// <summary>
        /// Shared by all instances and locked on itself; a key's total lasts until ResetTotal
        /// removes it.
        /// </summary>
        private static readonly Dictionary<string, TimeSpan> _totalElapsed = new Dictionary<string, TimeSpan>();
        private static int _nextID;

        private readonly object _lock = new object();
        /// <summary>
        /// Sequence number written into trace lines to pair a START line with its END line.
        /// </summary>
        private readonly int    _id   = ++_nextID;

        private DateTime _startTime;
        private bool     _stopped;

        public string   Key { get; private set; }
        /// <summary>
        /// Read live from DateTime.Now, not frozen at Stop.
        /// </summary>
        public TimeSpan Elapsed => DateTime.Now - _startTime;

        private StopWatch(string key)
        {
            Key = key;
            Start();
        }

        public static StopWatch Create(string key)
        {
            return null;
        }

        public void ResetTotal()
        {
            ResetTotal(Key);
        }

        public TimeSpan GetTotalElapsed()
        {
            return GetTotalElapsed(Key);
        }

        public static void ResetTotal(string key)
        {
            lock (_totalElapsed)
            {
                _totalElapsed.Remove(key);
            }
        }

        public TimeSpan GetTotalElapsed(string key)
        {
            lock (_totalElapsed)
            {
                // An unknown key reads as TimeSpan.Zero.
                if (!_totalElapsed.TryGetValue(key, out TimeSpan result))
                    return TimeSpan.Zero;
                return result;
            }
        }

        private void Start()
        {
            // Exceptions from logging are swallowed so starting a watch does not throw.
            try
            {
                _startTime = DateTime.Now;
                LogStart();
            }
            catch
            {
                // ignore
            }
        }

        public void Stop()
        {
            try
            {
                lock (_lock)
                {
                    // The flag is set under the instance lock, so a second Stop or Dispose adds
                    // nothing.
                    if (_stopped) return;
                    _stopped = true;
                }

                lock (_totalElapsed)
                {
                    // Example: a stored total of 2 s plus an elapsed 0.5 s stores 2.5 s under Key.
                    _totalElapsed[Key] = GetTotalElapsed() + Elapsed;
                }

                LogEnd();
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// ConditionalAttribute removes calls to this method unless LOG_ENABLED is defined at
        /// compile time.
        /// </summary>
        [Conditional("LOG_ENABLED")]
        private void LogStart()
        {
            LogManager.Trace($"#STOPWATCH, START, {Key}, {_id}", true);
        }

        [Conditional("LOG_ENABLED")]
        private void LogEnd()
        {
            LogManager.Trace(
                $"#STOPWATCH, END, {Key}, {_id}, {FormatTimeSpan(Elapsed)}, {FormatTimeSpan(GetTotalElapsed())}", true);
        }

        private string FormatTimeSpan(TimeSpan ts)
        {
            // Prints at least three integer digits and four decimals: 1.5 s prints as 001.5000.
            return $"{ts.TotalSeconds:,000.0000}";
        }

        void IDisposable.Dispose()
        {
            Stop();
        }
    }
}

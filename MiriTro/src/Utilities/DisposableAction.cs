/*
 * Wraps an action so it runs once, on the first Dispose; the lock and the cleared field make later
 * or concurrent Dispose calls do nothing.
 */
using System;

namespace MiriTro.Utilities
{
    public class DisposableAction : IDisposable
    {
        private Action _action;
        private object _lockObj = new object();

        public DisposableAction(Action action)
        {
            _action = action;
        }

        public void Dispose()
        {
            lock (_lockObj)
            {
                if (_action != null)
                {
                    _action();
                    _action = null;
                }
            }
            GC.SuppressFinalize(this);
        }
    }
}

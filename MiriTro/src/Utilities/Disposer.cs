/*
 * Guards a one-time dispose: the first Dispose call records it, suppresses the object's finalizer
 * and returns true; later calls return false.
 */
using System;

namespace MiriTro.Utilities
{
    public class Disposer
    {
        public bool IsDisposed { get; private set; } = false;

        public bool Dispose(object obj)
        {
            if (this.IsDisposed)
            {
                return false;
            }
            this.IsDisposed = true;
            GC.SuppressFinalize(obj);
            return true;
        }
    }
}

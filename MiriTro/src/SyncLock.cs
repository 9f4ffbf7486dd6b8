/*
 * Wraps a one-slot SemaphoreSlim as a disposable lock obtained through ISyncLock. The extension
 * methods cast to SyncLock and give false for null or any other implementation, and each SyncLock
 * method gives false instead of throwing once the lock is disposed or the operation fails.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MiriTro
{
    public static class SyncLockExtensions
    {
        public static bool TryLock(this ISyncLock @this)
        {
            return (@this as SyncLock)?.TryLock() ?? false;
        }

        public static async Task<bool> TryLockAsync(this ISyncLock @this)
        {
            SyncLock syncLock = @this as SyncLock;
            return syncLock != null ? await syncLock.TryLockAsync() : false;
        }

        public static bool UnLock(this ISyncLock @this)
        {
            return (@this as SyncLock)?.UnLock() ?? false;
        }
    }

    public interface ISyncLock : IDisposable
    {
        /// <summary>
        /// The way to obtain a lock from outside the assembly, since SyncLock itself is internal.
        /// </summary>
        static public ISyncLock CreateLock()
        {
            return new SyncLock();
        }
    }

    internal class SyncLock : ISyncLock
    {
        /// <summary>
        /// Initial count of one lets a single holder in at a time; Dispose sets this to null, which
        /// the other methods check.
        /// </summary>
        private SemaphoreSlim Lock = new SemaphoreSlim(initialCount: 1);

        public bool TryLock()
        {
            try
            {
                if (Lock == null)
                {
                    return false;
                }

                Lock.Wait();

                // Rechecked after the wait, so a Dispose that nulled the field meanwhile makes
                // this return false.
                return Lock != null;
            }
            catch
            {
                return false;
            }
        }

        public async Task<bool> TryLockAsync()
        {
            try
            {
                if (Lock == null)
                {
                    return false;
                }

                await Lock.WaitAsync();

                return Lock != null;
            }
            catch
            {
                return false;
            }
        }

        public bool UnLock()
        {
            try
            {
                if (Lock == null)
                {
                    return false;
                }

                Lock.Release();

                return true;
            }
            catch
            {
                return false;
            }
        }

        public void Dispose()
        {
            try
            {
                if (Lock != null)
                {
                    Lock.Dispose();
                    Lock = null;
                }
            }
            catch
            {
            }
        }
    }
}

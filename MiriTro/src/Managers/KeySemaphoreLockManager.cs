/*
 * Provides per-key mutual exclusion: callers using the same key, compared case-insensitively, run
 * one at a time, while different keys proceed in parallel. Each key maps to a shared entry with a
 * one-slot semaphore and a count of holders plus waiters. Acquiring returns an IDisposable whose
 * Dispose releases the slot, and the entry is removed and its semaphore disposed once the count
 * falls to zero. Each acquisition must be disposed once, because every Dispose decrements the
 * count.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace MiriTro.Managers
{
    public class KeySemaphoreLockManager
    {
        private class ResourceLock
        {
            private readonly KeySemaphoreLockManager _keySemaphoreLockManager;
            public readonly string CacheKey;
            public readonly SemaphoreSlim SemaphoreSlim = new SemaphoreSlim(1);
            /// <summary>
            /// Starts at 1 because the caller that creates the entry counts as its first user.
            /// </summary>
            public int WaitingCount = 1;

            public ResourceLock(KeySemaphoreLockManager cacheLockManager, string cacheKey)
            {
                this._keySemaphoreLockManager = cacheLockManager;
                this.CacheKey = cacheKey;
            }

            public void Release()
            {
                _keySemaphoreLockManager.Release(this);
            }
        }

        private readonly Dictionary<string, ResourceLock> _locks = new Dictionary<string, ResourceLock>(StringComparer.OrdinalIgnoreCase);

        private ResourceLock GetResourceLock(string key)
        {
            ResourceLock resourceCacheLock = null;
            // Lookup and increment share a lock with Release's decrement and removal. A caller
            // therefore either joins an entry whose count is above zero or, after removal, creates
            // a fresh one, and never receives a disposed semaphore.
            lock (_locks)
            {
                if (!_locks.TryGetValue(key, out resourceCacheLock))
                {
                    resourceCacheLock = new ResourceLock(this, key);
                    _locks.Add(key, resourceCacheLock);
                }
                else
                {
                    resourceCacheLock.WaitingCount++;
                }
            }
            return resourceCacheLock;
        }

        public async Task<IDisposable> AquireLockAsync(string key, CancellationToken cancellationToken = default)
        {
            var resourceLock = GetResourceLock(key);

            // The count was raised before waiting, so the entry stays registered while this caller
            // is queued.
            await resourceLock.SemaphoreSlim.WaitAsync(cancellationToken).ConfigureAwait(false);

            return new AutoUnlocker(resourceLock);
        }

        public IDisposable AquireLock(string key)
        {
            var resourceLock = GetResourceLock(key);

            resourceLock.SemaphoreSlim.Wait();

            return new AutoUnlocker(resourceLock);
        }

        private void Release(ResourceLock resourceLock)
        {
            lock (_locks)
            {
                // Example: A holds "x" while B waits, so the count is 2. A's release lets B in and
                // leaves 1; B's release reaches 0, which removes and disposes the entry.
                resourceLock.SemaphoreSlim.Release();
                resourceLock.WaitingCount--;

                if (resourceLock.WaitingCount == 0 && _locks.ContainsKey(resourceLock.CacheKey))
                {
                    _locks.Remove(resourceLock.CacheKey);
                    resourceLock.SemaphoreSlim.Dispose();
                }
            }
        }

        private class AutoUnlocker : IDisposable
        {
            public readonly ResourceLock ResourceLock;

            public AutoUnlocker(ResourceLock resourceLock)
            {
                this.ResourceLock = resourceLock;
            }

            public void Dispose()
            {
                this.ResourceLock.Release();
                GC.SuppressFinalize(this);
            }
        }
    }
}

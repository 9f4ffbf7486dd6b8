/*
 * Collects disposables so they can be released together. Add and Remove track items under a lock
 * until Dispose marks the collection disposed and passes the list to Helpers.ReleaseAll. The
 * non-generic subclass fixes the item type to IDisposable.
 */
using System;
using System.Collections.Generic;

namespace MiriTro.Utilities
{
    public class DisposableItems : DisposableItems<IDisposable>
    {
        public DisposableItems(IEnumerable<IDisposable> items) : base(items)
        {
        }

        public DisposableItems()
        {
        }
    }
    public class DisposableItems<TDisposable> : IDisposable where TDisposable : System.IDisposable
    {
        private bool _isDisposed = false;
        private readonly object _lockObj = new object();

        private List<TDisposable> _items = new List<TDisposable>();

        public DisposableItems()
        {
        }

        public DisposableItems(IEnumerable<TDisposable> items)
        {
            AddRange(items);
        }

        public TDisposable Add(TDisposable item)
        {
            return Add<TDisposable>(item);
        }

        /// <summary>
        /// Returns the item so a caller can add and keep it in one expression. It returns default
        /// and tracks nothing when the collection is already disposed or the item is null.
        /// </summary>
        public T Add<T>(T item) where T : TDisposable
        {
            lock (_lockObj)
            {
                if (_isDisposed || item == null || _items == null)
                {
                    return default;
                }
                _items?.Add(item);
                return item;
            }
        }

        public void AddRange(IEnumerable<TDisposable> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }

        public void Remove(TDisposable item)
        {
            // Like Add, this runs under the lock.
            lock (_lockObj)
            {
                if (_isDisposed || item == null || _items == null)
                {
                    return;
                }
                _items.Remove(item);
            }
        }

        public void Dispose()
        {
            lock (_lockObj)
            {
                if (_isDisposed)
                {
                    return;
                }
                // The flag is set under the lock before the release, so any Add or Remove arriving
                // afterwards returns early instead of touching the list being released.
                _isDisposed = true;
            }
            Helpers.ReleaseAll(ref _items);
            GC.SuppressFinalize(this);
        }
    }
}

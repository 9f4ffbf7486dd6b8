/*
 * Size-bounded cache that evicts the least recently used entries first. A dictionary maps each key
 * to its node in a linked list, ordered from most recently used at the front to least at the back.
 * Put and Get move entries to the front, and MakeSpace removes from the back. Each value's size is
 * computed once by the supplied function and summed in TotalSize. Evicted or replaced values have
 * Release called on them, and all changing operations share one lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MiriTro.Utilities
{
    public class LRUCache<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>> where TValue : class, ICacheItem
    {
        /// <summary>
        /// List node payload; it keeps the key so that eviction from the list end can also remove
        /// the dictionary entry.
        /// </summary>
        private class CacheInfo
        {
            public TKey Key;
            public TValue Value;
            public int Size;
        }

        private readonly object _lockObj = new object();
        private readonly int _maxSize;
        private readonly Func<TValue, int> _sizeOfFunc;
        private readonly Dictionary<TKey, LinkedListNode<CacheInfo>> _cacheEntries;
        private readonly LinkedList<CacheInfo> _cacheList;


        public LRUCache(int maxSize, Func<TValue, int> sizeOfFunc, IEqualityComparer<TKey> comparer = null)
        {
            _maxSize = maxSize;
            _sizeOfFunc = sizeOfFunc;
            _cacheEntries = new Dictionary<TKey, LinkedListNode<CacheInfo>>(comparer);
            _cacheList = new LinkedList<CacheInfo>();
        }

        public void EvictAll()
        {
            lock (_lockObj)
            {
                foreach (var cacheInfo in _cacheList)
                {
                    // Release failures are swallowed, so one failing item does not stop the rest
                    // from being cleared.
                    Release(cacheInfo.Value);
                }
                _cacheEntries.Clear();
                _cacheList.Clear();

                TotalSize = 0;
            }
        }

        public void Remove(TKey key)
        {
            lock (_lockObj)
            {
                if (_cacheEntries.TryGetValue(key, out LinkedListNode<CacheInfo> cacheInfo))
                {
                    Release(cacheInfo.Value.Value);
                    _cacheEntries.Remove(key);
                    _cacheList.Remove(cacheInfo);

                    TotalSize -= cacheInfo.Value.Size;
                }
            }
        }

        private void Release(ICacheItem cacheItem)
        {
            try
            {
                cacheItem.Release();
            }
            catch
            {
                // ignore
            }
        }

        public int Count
        {
            get
            {
                return _cacheEntries.Count;
            }
        }

        public int TotalSize { get; private set; }

        public bool ContainsKey(TKey key)
        {
            lock (_lockObj)
            {
                return _cacheEntries.ContainsKey(key);
            }
        }

        public void Put(TKey key, TValue value)
        {
            lock (_lockObj)
            {
                // Replacing a key releases the old value first. The lock is reentrant, so the
                // nested lock in Remove does not block. Putting null just removes the key.
                Remove(key);

                if (value != null)
                {
                    var cacheInfo = new CacheInfo
                    {
                        Key = key,
                        Value = value,
                        Size  = _sizeOfFunc.Invoke(value)
                    };

                    // Example: maxSize 100, oldest entry A of size 50 and B of size 30, so
                    // TotalSize is 80. Putting C of size 40 evicts A because 80+40>100, then stops
                    // at 30+40=70. A value larger than maxSize evicts everything and is still
                    // stored.
                    MakeSpace(cacheInfo);
                    _cacheEntries.Add(key, _cacheList.AddFirst(cacheInfo));
                    TotalSize += cacheInfo.Size;
                }
            }
        }

        private void MakeSpace(CacheInfo cacheInfo)
        {
            while (Count > 0 && TotalSize + cacheInfo.Size > _maxSize)
            {
                Remove(_cacheList.Last.Value.Key);
            }
        }

        public TValue Get(TKey key)
        {
            lock (_lockObj)
            {
                if (!_cacheEntries.TryGetValue(key, out LinkedListNode<CacheInfo> cacheInfo))
                    return null;

                // Moves the entry to the front, marking it most recently used; the same CacheInfo
                // is reused, so its size stays as first computed.
                _cacheList.Remove(cacheInfo);
                _cacheEntries[key] = _cacheList.AddFirst(cacheInfo.Value);
                return cacheInfo.Value.Value;
            }
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // Yields entries from most to least recently used.
            foreach (var p in _cacheList)
            {
                yield return new KeyValuePair<TKey, TValue>(p.Key, p.Value);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

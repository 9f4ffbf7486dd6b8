/*
 * Stores text or binary content as files under one folder and keeps their total size under a byte
 * limit. An in-memory linked list of file records, built lazily from disk with the oldest first,
 * sets the eviction order. SetAsync and ClearItem remove a file's record, SetAsync adds it back at
 * the end, and the list is then trimmed from the front once the total exceeds the limit. Reads
 * leave the order alone. Per-path locks guard each file operation, while _lockObj guards the list
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiriTro.Interfaces;
using MiriTro.Utilities;
using Xamarin.Forms;
using FileInfo = MiriTro.Interfaces.FileInfo;

namespace MiriTro.Managers.Caching
{
    public class CacheManager
    {
        /// <summary>
        /// Full folder path holding the cached files, fixed at construction.
        /// </summary>
        private readonly string _folder;
        private readonly int _maxSize;
        private LinkedList<FileInfo> _cacheIndex;
        /// <summary>
        /// Fraction of _maxSize that a trim brings the total down to.
        /// </summary>
        private const double TRUNCATE_RATIO = 0.5;
        /// <summary>
        /// Guards _cacheIndex; C# lock is reentrant, so the nested GetCacheIndex, GetCacheSize and
        /// TruncateInternal calls made under it do not deadlock.
        /// </summary>
        private readonly object _lockObj = new object();
        private readonly ISaveAndLoad _saveLoad = DependencyService.Get<ISaveAndLoad>();
        private readonly KeySemaphoreLockManager _keyLockManager = new KeySemaphoreLockManager();

        #region "Cache Settings"

        /// <param name="folder">Relative folder path</param>
        /// <param name="maxSize">Maximum cache size in bytes</param>
        public CacheManager(string folder, int maxSize, bool cache)
        {
            // The relative folder goes under the platform cache folder when cache is true,
            // otherwise under the app folder.
            _folder = _saveLoad.Combine((cache ? _saveLoad.CacheFolder : _saveLoad.AppFolder), folder);
            _maxSize = maxSize;
        }

        /// <summary>
        /// Builds the cache index to track cache size and LRU time.
        /// </summary>
        private LinkedList<FileInfo> GetCacheIndex()
        {
            lock (_lockObj)
            {
                // The folder is scanned only on first use; after that every call returns the same
                // list, which UpdateCacheIndex and Clear keep in step with disk.
                if (_cacheIndex == null)
                {
                    _cacheIndex = new LinkedList<FileInfo>();

                    //Iterate through all files in order of last modified date.
                    foreach (FileInfo f in _saveLoad.GetFiles(_folder).OrderBy(f => f.ModifiedDate))
                    {
                        _cacheIndex.AddLast(f);
                    }
                }

                return _cacheIndex;
            }
        }

        /// <summary>
        /// Gets the total cache size in bytes.
        /// </summary>
        public long GetCacheSize()
        {
            // Sums Size over every record, so the cost grows with the number of files; an empty
            // index gives 0.
            lock (_lockObj)
            {
                long cacheSize = 0L;
                foreach (FileInfo f in GetCacheIndex())
                {
                    cacheSize += f.Size;
                }

                return cacheSize;
            }
        }

        public void Clear()
        {
            lock (_lockObj)
            {
                // The existing list is emptied rather than dropped, so it stays non-null and later
                // calls do not scan the folder again.
                GetCacheIndex().Clear();
                _saveLoad.DeleteFolder(_folder, true);
            }
        }

        #endregion

        protected async Task<byte[]> GetBinaryAsync(string fileName, CancellationToken cancellationToken)
        {
            // Yields null when the load fails or the loaded object is not a byte array.
            return (await GetAsync(fileName, true, cancellationToken).ConfigureAwait(false)) as byte[];
        }

        protected async Task<string> GetTextAsync(string fileName, CancellationToken cancellationToken)
        {
            return (await GetAsync(fileName, false, cancellationToken).ConfigureAwait(false)) as string;
        }

        private async Task<object> GetAsync(string fileName, bool binary, CancellationToken cancellationToken)
        {
            // The full path is the key for locking, for loading and for matching index records.
            string fullFileName = _saveLoad.Combine(_folder, fileName);

            // Holds this path's lock for the whole load; SetAsync and ClearItem take the lock for
            // the same key.
            using (await _keyLockManager.AquireLockAsync(fullFileName).ConfigureAwait(false))
            {
                try
                {
                    return binary ?
                        await _saveLoad.LoadBinaryAsync(fullFileName, cancellationToken).ConfigureAwait(false)
                        : await _saveLoad.LoadTextAsync(fullFileName, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Load failures are logged and returned as null instead of being thrown.
                    LogManager.Error(ex, "Failed to retrieve from cache: " + fullFileName, true);
                    return null;
                }
            }
        }

        protected async Task SetAsync(string fileName, object content, CancellationToken cancellationToken)
        {
            string fullFileName = _saveLoad.Combine(_folder, fileName);
            FileInfo fileInfo = null;

            using (await _keyLockManager.AquireLockAsync(fullFileName))
            {
                // Null content deletes the file, and a string or byte array is written and yields
                // its new record; content of any other type writes nothing and leaves fileInfo
                // null.
                if (content != null)
                {
                    //Save to disk
                    if (content is string)
                    {
                        fileInfo = await _saveLoad.SaveTextAsync(fullFileName, content as string, cancellationToken).ConfigureAwait(false);
                    }
                    else if (content is byte[])
                    {
                        fileInfo = await _saveLoad.SaveBinaryAsync(fullFileName, content as byte[], cancellationToken).ConfigureAwait(false);
                    }
                }
                else
                {
                    _saveLoad.DeleteFile(fullFileName);
                }

                // With fileInfo null the file's old record is only removed; otherwise the record
                // moves to the end as the newest.
                UpdateCacheIndex(fullFileName, fileInfo);
            }
        }

        protected void ClearItem(string fileName)
        {
            string fullFileName = _saveLoad.Combine(_folder, fileName);

            // Uses the blocking lock form because this method is synchronous.
            using (_keyLockManager.AquireLock(fullFileName))
            {
                _saveLoad.DeleteFile(fullFileName);

                UpdateCacheIndex(fullFileName, null);
            }
        }

        private void UpdateCacheIndex(string fullFileName, FileInfo fileInfo)
        {
            lock (_lockObj)
            {
                LinkedList<FileInfo> cacheIndex = GetCacheIndex();

                //Remove this entry from cache index
                if (cacheIndex.Count > 0)
                {
                    // Last.Next is null, so the loop walks the whole list and removes only the
                    // first record whose FileName matches the full path.
                    for (LinkedListNode<FileInfo> n = cacheIndex.First; n != cacheIndex.Last.Next; n = n.Next)
                    {
                        if (n != null && n.Value.FileName == fullFileName)
                        {
                            cacheIndex.Remove(n);
                            break;
                        }
                    }
                }

                if (fileInfo != null)
                {
                    cacheIndex.AddLast(fileInfo);
                }

                TruncateInternal();
            }
        }

        private void TruncateInternal()
        {
            lock (_lockObj)
            {
                LinkedList<FileInfo> cacheIndex = GetCacheIndex();

                long cacheSize = GetCacheSize();
                if (cacheSize > _maxSize)
                {
                    // The target is half the limit; e.g. with _maxSize 1000 and a total of 1200,
                    // records are removed from the front until the total is 500 or less, which
                    // also evicts a newly written file if it alone exceeds 500.
                    int newCacheSize = (int)(_maxSize * TRUNCATE_RATIO);
                    while (cacheSize > newCacheSize)
                    {
                        // The front holds the oldest record: the earliest modified file from the
                        // first scan, or the one written longest ago since then.
                        FileInfo fileToDelete = cacheIndex.First();
                        _saveLoad.DeleteFile(fileToDelete.FileName);
                        cacheIndex.RemoveFirst();
                        cacheSize -= fileToDelete.Size;
                    }
                }
            }
        }
    }
}

/*
 * Keeps decoded Android bitmaps in a least-recently-used memory cache, and separately re-encodes
 * pictures as scaled-down JPEG. The cache is a linked list ordered from most to least recently
 * used, a dictionary from cache key to list node, and a running byte total. Every cache member
 * takes the same lock on the list, so the three always change together. Reads move a hit to the
 * front, and writes add at the front and then evict from the back.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using MiriTro.Interfaces;
using MiriTro.UI;
using Xamarin.Forms;

[assembly: Dependency(typeof(ZalreBex.Droid.Services.BitmapService))]
namespace ZalreBex.Droid.Services
{
    /// <summary>
    /// The image cache on Android: decoded bitmaps are kept in memory up to MEMORY_CACHE_SIZE
    /// bytes, the least recently used going first.
    /// </summary>
    public class BitmapService : MiriTro.Services.BitmapService<Bitmap>, IBitmapService
    {
        private readonly LinkedList<(string Key, Bitmap Bitmap)> _memoryCache = new LinkedList<(string Key, Bitmap Bitmap)>();
        /// <summary>
        /// Lets a lookup or removal find its node without scanning the list; the list and the index
        /// always hold the same keys.
        /// </summary>
        private readonly Dictionary<string, LinkedListNode<(string Key, Bitmap Bitmap)>> _memoryCacheIndex = new Dictionary<string, LinkedListNode<(string Key, Bitmap Bitmap)>>();
        private long _memoryCacheSize;

        /// <summary>
        /// The one instance, the one the dependency service hands out.
        /// </summary>
        public static BitmapService Instance => (BitmapService)DependencyService.Get<IBitmapService>();

        /// <summary>
        /// Estimates 4 bytes a pixel, so 1000 x 500 counts as 2,000,000. The long cast keeps large
        /// sizes from overflowing int, and a null bitmap counts as 0.
        /// </summary>
        private static long SizeOf(Bitmap bitmap) => bitmap == null ? 0 : (long)bitmap.Width * bitmap.Height * 4;

        protected override void ClearMemoryCacheItem(MiriTroImageID imageID)
        {
            lock (_memoryCache)
            {
                if (_memoryCacheIndex.Remove(imageID.CacheKey, out var node))
                {
                    _memoryCache.Remove(node);
                    _memoryCacheSize -= SizeOf(node.Value.Bitmap);
                }
            }
        }

        protected override void ClearMemoryCache()
        {
            lock (_memoryCache)
            {
                _memoryCache.Clear();
                _memoryCacheIndex.Clear();
                _memoryCacheSize = 0;
            }
        }

        protected override ValueTask<Bitmap> GetMemoryCacheBitmap(MiriTroImageID imageID)
        {
            lock (_memoryCache)
            {
                if (!_memoryCacheIndex.TryGetValue(imageID.CacheKey, out var node))
                    return new ValueTask<Bitmap>((Bitmap)null);
                // Moving the hit to the front marks it most recently used, so eviction from the
                // tail takes it last.
                _memoryCache.Remove(node);
                _memoryCache.AddFirst(node);
                return new ValueTask<Bitmap>(node.Value.Bitmap);
            }
        }

        protected override void SetMemoryCacheBitmap(MiriTroImageID imageID, Bitmap bitmap)
        {
            // Drops any earlier entry for the key first, so its size is subtracted and no stale
            // node stays in the list.
            ClearMemoryCacheItem(imageID);
            lock (_memoryCache)
            {
                _memoryCacheIndex[imageID.CacheKey] = _memoryCache.AddFirst((imageID.CacheKey, bitmap));
                _memoryCacheSize += SizeOf(bitmap);
                // Evicts from the least recently used end, but always keeps the entry just added,
                // even when it alone exceeds MEMORY_CACHE_SIZE.
                while (_memoryCacheSize > MEMORY_CACHE_SIZE && _memoryCache.Count > 1)
                {
                    var last = _memoryCache.Last;
                    _memoryCache.RemoveLast();
                    _memoryCacheIndex.Remove(last.Value.Key);
                    _memoryCacheSize -= SizeOf(last.Value.Bitmap);
                }
            }
        }

        protected override bool ContainsMemoryCacheItem(MiriTroImageID imageID)
        {
            lock (_memoryCache)
                return _memoryCacheIndex.ContainsKey(imageID.CacheKey);
        }

        /// <summary>
        /// Data that is not an image, such as the empty entry of a failed download, gives null.
        /// </summary>
        protected override Task<Bitmap> ConvertToBitmap(byte[] data)
        {
            if (data == null || data.Length == 0)
                return Task.FromResult<Bitmap>(null);
            return BitmapFactory.DecodeByteArrayAsync(data, 0, data.Length);
        }

        /// <summary>
        /// Writes the picture as JPEG, scaled down to fit within width x height when it is larger,
        /// keeping its proportions.
        /// </summary>
        public async Task ConvertImageAsync(Stream inputStream, int? width, int? height, int? quality, Stream outputStream)
        {
            // The whole stream is buffered, because the decoder takes a byte array.
            byte[] data;
            using (var memoryStream = new MemoryStream())
            {
                await inputStream.CopyToAsync(memoryStream);
                data = memoryStream.ToArray();
            }

            var bitmap = await BitmapFactory.DecodeByteArrayAsync(data, 0, data.Length);
            if (bitmap == null)
                throw new InvalidDataException("The picture could not be decoded");

            // A null limit counts as the bitmap's own size, and the outer Min keeps the picture
            // from growing. For example, a 4000 x 3000 picture with width 1000 and no height gives
            // min(0.25, 1) = 0.25, so the result is 1000 x 750.
            var scale = System.Math.Min(1.0, System.Math.Min((double)(width ?? bitmap.Width) / bitmap.Width, (double)(height ?? bitmap.Height) / bitmap.Height));
            if (scale < 1.0)
                bitmap = Bitmap.CreateScaledBitmap(bitmap, (int)(bitmap.Width * scale), (int)(bitmap.Height * scale), true);

            // A null quality writes at 100.
            await bitmap.CompressAsync(Bitmap.CompressFormat.Jpeg, quality ?? 100, outputStream);
        }
    }
}

/*
 * Clears the caches selected by a flags value, checking logs, images, cached web responses and
 * language data in that order; each set flag clears its cache independently of the others.
 */
using System;
using System.Threading.Tasks;
using MiriTro.Interfaces;
using Xamarin.Forms;
using static FFImageLoading.Cache.CacheType;
using static FFImageLoading.ImageService;

namespace MiriTro.Managers.Caching
{
    public static class ClearCacheManager
    {
        public static async Task ClearCacheAsync(CacheTypes cacheTypes)
        {
            LogManager.Trace($"{nameof(ClearCacheAsync)}: {cacheTypes}");

            if (cacheTypes.HasFlag(CacheTypes.Logs))
            {
                // Clears inflight logs first...
                LogManager.ClearLogs();
            }

            if (cacheTypes.HasFlag(CacheTypes.Images))
            {
                // Clear UI cached items
                DependencyService.Get<IBitmapService>()?.Clear();
                // FFImageLoading's CacheType.All invalidates both its memory and its disk image
                // caches.
                await Instance.InvalidateCacheAsync(FFImageLoading.Cache.CacheType.All);
            }

            if (cacheTypes.HasFlag(CacheTypes.Web))
            {
                // Clear web cached responses
                OfflineCacheManager.Instance.Clear();
            }

            if (cacheTypes.HasFlag(CacheTypes.Languages))
            {
                LocalizationManager.Clear();
            }
        }

        /// <summary>
        /// Values are powers of two so they can be combined; UI is 6 (Images and Web) and All is
        /// 15, so All clears every cache while UI leaves logs and language data alone.
        /// </summary>
        [Flags]
        public enum CacheTypes
        {
            Logs = 1,
            Images = 2,
            Web = 4,
            Languages = 8,

            UI = Images | Web,
            All = Logs | UI | Languages
        }
    }
}

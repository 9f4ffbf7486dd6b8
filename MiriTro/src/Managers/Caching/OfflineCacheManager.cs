/*
 * Caches objects as JSON files named after a key, in the WebCache subfolder of the platform cache
 * folder, through one shared instance. Values are serialized with Json.NET on write and
 * deserialized to the requested type on read; failures in either direction are logged and
 * swallowed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace MiriTro.Managers.Caching
{
    public class OfflineCacheManager : CacheManager
    {
        private static readonly string WEB_CACHE_SUBFOLDER = "WebCache";
        /// <summary>
        /// Passed to the base class as the byte limit, so trims bring the total down to half of it.
        /// </summary>
        private static int MAX_CACHE_SIZE = 20766720; //Size in bytes

        public class CacheObject<T>
        {
            public T Value { get; set; }
        }

        private static OfflineCacheManager _instance;
        /// <summary>
        /// Created on the first access to Instance.
        /// </summary>
        public static OfflineCacheManager Instance => _instance ?? (_instance = new OfflineCacheManager());

        private OfflineCacheManager()
        : base(WEB_CACHE_SUBFOLDER, MAX_CACHE_SIZE, true)
        {
        }

        public async Task<CacheObject<T>> GetAsync<T>(string key, CancellationToken cancellationToken)
        {
            try
            {
                string filename = $"{key}.json";
                var json = await GetTextAsync(filename, cancellationToken);
                // Empty or whitespace text counts as a miss, and so does the null returned by a
                // failed read.
                if (string.IsNullOrWhiteSpace(json))
                {
                    return null;
                }

                var result = JsonConvert.DeserializeObject<T>(json);

                // The wrapper lets callers tell a stored null from a miss: a value saved as null
                // is written as the text null, which deserializes to default(T) inside a non-null
                // CacheObject.
                return new CacheObject<T>
                {
                    Value = result
                };
            }
            catch (Exception ex)
            {
                LogManager.Error(ex, "Failed to retrieve from cache: " + key, true);
                return null;
            }
        }

        public async Task SetAsync(string key, object obj, CancellationToken cancellationToken)
        {
            try
            {
                string filename = $"{key}.json";
                // SerializeObject always returns a string, so this call writes the file and never
                // reaches the base class's delete branch.
                await base.SetAsync(filename, JsonConvert.SerializeObject(obj), cancellationToken);
            }
            catch (Exception ex)
            {
                LogManager.Error(ex, "Failed to retrieve from cache: " + key, true);
            }
        }
    }
}

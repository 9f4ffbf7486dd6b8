// Stand-in for Xamarin.FFImageLoading (not served by NuGet): CachedImage is a plain Forms image,
// and the image service holds the configuration and has no cache of its own to invalidate.
using System.Net.Http;
using System.Threading.Tasks;

namespace FFImageLoading.Forms
{
    public class CachedImage : Xamarin.Forms.Image
    {
    }
}

namespace FFImageLoading.Cache
{
    public enum CacheType
    {
        All
    }
}

namespace FFImageLoading.Config
{
    public class Configuration
    {
        public HttpClient HttpClient { get; set; }
    }
}

namespace FFImageLoading
{
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        public Config.Configuration Config { get; private set; } = new Config.Configuration();

        public void Initialize(Config.Configuration configuration) => Config = configuration;

        public Task InvalidateCacheAsync(Cache.CacheType cacheType) => Task.CompletedTask;
    }
}

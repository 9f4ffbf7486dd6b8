/*
 * Cache entry contract with a single Release method.
 */
namespace MiriTro.Utilities
{
    public interface ICacheItem
    {
        void Release();
    }
}

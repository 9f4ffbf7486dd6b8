/*
 * Variable holder: set, get with or without a default, try-get, presence check, and clear.
 */
namespace MiriTro.Utilities
{
    public interface IContextVariable
    {
        void Set(object value);

        object Get();

        T Get<T>(T defaultValue);

        bool TryGet(out object value);

        bool TryGet<T>(out T value);

        bool HasValue { get; }

        void Clear();
    }
}

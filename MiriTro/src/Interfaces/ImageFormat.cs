/*
 * Image encodings: PNG is zero and the default, JPEG is one.
 */
namespace MiriTro.Interfaces
{
    public enum ImageFormat
    {
        PNG = 0,
        JPEG = 1
    }
}

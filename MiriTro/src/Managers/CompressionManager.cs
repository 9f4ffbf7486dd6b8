/*
 * Gzip-compresses and decompresses whole byte arrays in memory, using the fastest compression
 * level.
 */
using System.IO;
using System.IO.Compression;

namespace MiriTro.Managers
{
    public static class CompressionManager
    {
        public static byte[] Compress(byte[] data)
        {
            using(var inputStream = new MemoryStream(data))
                using (var outputStream = new MemoryStream())
            {
                // The gzip stream must be disposed before ToArray so its final block and footer
                // are written; ToArray still works on the MemoryStream it closes.
                using (var gzip = new GZipStream(outputStream, CompressionLevel.Fastest))
                    inputStream.CopyTo(gzip);
                return outputStream.ToArray();
            }
        }

        public static byte[] Decompress(byte[] data)
        {
            using (var inputStream = new MemoryStream(data))
                using (var outputStream = new MemoryStream())
            {
                // Input that is not gzip data makes the copy throw instead of returning bytes.
                using (var gzip = new GZipStream(inputStream, CompressionMode.Decompress))
                {
                    gzip.CopyTo(outputStream);
                    return outputStream.ToArray();
                }
            }
        }
    }
}

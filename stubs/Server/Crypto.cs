// Replacement server: the transport encoding the client speaks (EncryptionManager, CompressionManager):
// AES-256-CBC with PKCS7 under the client's key, the 16-byte IV in front, base64 text; gzip.
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace Stubs.Server
{
    public static class Crypto
    {
        /// <summary>The client build's key: the same 32 characters as its EncryptionManager.</summary>
        public static string Key { get; } = "YOUR_32_CHARACTER_ENCRYPTION_KEY";

        private static Aes CreateAes()
        {
            var aes = Aes.Create();
            aes.Key = Encoding.UTF8.GetBytes(Key);
            return aes;
        }

        public static byte[] Encrypt(byte[] data)
        {
            using var aes = CreateAes();
            var iv = RandomNumberGenerator.GetBytes(16);
            var encrypted = aes.EncryptCbc(data, iv, PaddingMode.PKCS7);
            var combined = new byte[iv.Length + encrypted.Length];
            iv.CopyTo(combined, 0);
            encrypted.CopyTo(combined, iv.Length);
            return combined;
        }

        public static byte[] Decrypt(byte[] data)
        {
            using var aes = CreateAes();
            return aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16), PaddingMode.PKCS7);
        }

        public static string EncryptText(string text) => Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(text)));

        public static string DecryptText(string base64) => Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(base64)));

        public static byte[] Compress(byte[] data)
        {
            using var output = new MemoryStream();
            using (var gzip = new GZipStream(output, CompressionLevel.Fastest))
                gzip.Write(data);
            return output.ToArray();
        }
    }
}

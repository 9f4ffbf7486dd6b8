/*
 * Non-ASCII JSON text is compressed, Base64-encoded and encrypted, then decrypted and decompressed
 * back to the same text. Two encryptions of the same input must differ.
 */
using System.Text;
using MiriTro.Managers;
using Xunit;

namespace MiriTro.Tests
{
    public class PayloadTests
    {
        [Fact]
        public void EncryptedCompressedPayloadReadsBack()
        {
            var text = "{\"Data\":\"é ✓\"}";
            var sent = CompressionManager.Compress(Encoding.UTF8.GetBytes(text)).ToBase64String().Encrypt();

            Assert.NotEqual(sent, CompressionManager.Compress(Encoding.UTF8.GetBytes(text)).ToBase64String().Encrypt());
            Assert.Equal(text, Encoding.UTF8.GetString(sent.Decrypt().ToUTF8String().Decompress()));
        }
    }
}

// Stand-in for PCLCrypto (not served by NuGet): the called members, handing on to
// System.Security.Cryptography.
using System.Security.Cryptography;

namespace PCLCrypto
{
    public enum SymmetricAlgorithm
    {
        AesCbcPkcs7
    }

    public interface ICryptographicKey
    {
    }

    public interface ISymmetricKeyAlgorithmProvider
    {
        ICryptographicKey CreateSymmetricKey(byte[] keyMaterial);
    }

    public static class WinRTCrypto
    {
        public static SymmetricKeyAlgorithmProviderFactory SymmetricKeyAlgorithmProvider { get; } = new SymmetricKeyAlgorithmProviderFactory();
        public static CryptographicEngineProvider CryptographicEngine { get; } = new CryptographicEngineProvider();
        public static CryptographicBufferProvider CryptographicBuffer { get; } = new CryptographicBufferProvider();
    }

    public class SymmetricKeyAlgorithmProviderFactory
    {
        /// <summary>
        /// The algorithm argument is ignored and AES-CBC with PKCS7 padding is always opened, where
        /// PCLCrypto opens the named algorithm.
        /// </summary>
        public ISymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm) => new AesProvider();
    }

    internal class AesProvider : ISymmetricKeyAlgorithmProvider
    {
        public ICryptographicKey CreateSymmetricKey(byte[] keyMaterial) => new AesKey(keyMaterial);
    }

    internal class AesKey : ICryptographicKey
    {
        public AesKey(byte[] keyMaterial) => KeyMaterial = (byte[])keyMaterial.Clone();

        public byte[] KeyMaterial { get; }

        public Aes Create()
        {
            var aes = Aes.Create();
            aes.Key = KeyMaterial;
            return aes;
        }
    }

    public class CryptographicEngineProvider
    {
        public byte[] Encrypt(ICryptographicKey key, byte[] data, byte[] iv)
        {
            using var aes = ((AesKey)key).Create();
            return aes.EncryptCbc(data, iv, PaddingMode.PKCS7);
        }

        public byte[] Decrypt(ICryptographicKey key, byte[] data, byte[] iv)
        {
            using var aes = ((AesKey)key).Create();
            return aes.DecryptCbc(data, iv, PaddingMode.PKCS7);
        }
    }

    public class CryptographicBufferProvider
    {
        public byte[] GenerateRandom(int length) => RandomNumberGenerator.GetBytes(length);
    }
}

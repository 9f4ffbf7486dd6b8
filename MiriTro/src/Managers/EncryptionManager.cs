/*
 * AES-CBC encryption with PKCS7 padding under one fixed key, where each ciphertext carries its own
 * IV. Encrypt draws a fresh random 16-byte IV and puts it in front of the ciphertext; Decrypt
 * splits that prefix off again and decrypts the rest. Output of Encrypt decrypts only with this
 * same key material.
 */
using System;
using System.Text;
using PCLCrypto;

namespace MiriTro.Managers
{
    public static class EncryptionManager
    {
        /// <summary>
        /// The same bytes serve as the key for both directions.
        /// </summary>
        private static readonly byte[] _keyMaterial = Encoding.UTF8.GetBytes("YOUR_32_CHARACTER_ENCRYPTION_KEY");
        private const int IV_SIZE = 16;

        public static byte[] Decrypt(byte[] encryptedData)
        {
            var iv = new byte[IV_SIZE];
            // Input shorter than IV_SIZE bytes makes this length negative and the array creation
            // throws.
            var newEncryptedData = new byte[encryptedData.Length - iv.Length];
            Array.Copy(encryptedData, iv, iv.Length);
            Array.Copy(encryptedData, iv.Length, newEncryptedData, 0, encryptedData.Length - iv.Length);
            var symAlg = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7);

            var key = symAlg.CreateSymmetricKey(_keyMaterial);

            // For a 48-byte input, bytes 0–15 are the IV and bytes 16–47 the 32-byte ciphertext;
            // padding is checked and stripped here.
            return WinRTCrypto.CryptographicEngine.Decrypt(key, newEncryptedData, iv);
        }

        public static byte[] Encrypt(byte[] unencryptedData)
        {
            ISymmetricKeyAlgorithmProvider symAlg = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7);

            ICryptographicKey key = symAlg.CreateSymmetricKey(_keyMaterial);

            // A new IV per call means encrypting the same plaintext twice gives different output.
            var iv = WinRTCrypto.CryptographicBuffer.GenerateRandom(IV_SIZE);

            var encryptedData = WinRTCrypto.CryptographicEngine.Encrypt(key, unencryptedData, iv);
            
            // Prepend IV
            var combinedData = new byte[iv.Length + encryptedData.Length];
            Array.Copy(iv, combinedData, iv.Length);
            // With PKCS7, 20 plaintext bytes pad to 32 ciphertext bytes, so the result here is 16
            // + 32 = 48 bytes.
            Array.Copy(encryptedData, 0, combinedData, iv.Length, encryptedData.Length);

            return combinedData;
        }
    }
}

/*
 * Encrypts and decrypts byte arrays with DES under the caller's key and IV, using the provider's
 * default CBC mode and PKCS7 padding. Each call writes the whole input through a CryptoStream into
 * a memory stream and returns the collected bytes.
 */
using System.IO;
using System.Security.Cryptography;
using MiriTro.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(ZalreBex.Shared.Services.DESCryptoService))]

namespace ZalreBex.Shared.Services
{
    public class DESCryptoService : IDESCryptoService
    {
        public byte[] Decrypt(byte[] encryptedData, byte[] keyData, byte[] ivData)
        {
            using (DESCryptoServiceProvider desCryptoServiceProvider = new DESCryptoServiceProvider())
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, desCryptoServiceProvider.CreateDecryptor(keyData, ivData), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(encryptedData, 0, encryptedData.Length);
                        // FlushFinalBlock processes the last block and strips the padding; reading
                        // the memory stream before it would miss that block.
                        cryptoStream.FlushFinalBlock();
                        return memoryStream.ToArray();
                    }
                }
            }
        }

        public byte[] Encrypt(byte[] unencryptedData, byte[] keyData, byte[] ivData)
        {
            using (DESCryptoServiceProvider desCryptoServiceProvider = new DESCryptoServiceProvider())
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, desCryptoServiceProvider.CreateEncryptor(keyData, ivData), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(unencryptedData, 0, unencryptedData.Length);
                        // Padding rounds the output up to whole 8-byte blocks, always adding at
                        // least one byte. Example: 10 input bytes give 16; 16 give 24.
                        cryptoStream.FlushFinalBlock();
                        return memoryStream.ToArray();
                    }
                }
            }
        }
    }
}

/*
 * Byte-array encrypt and decrypt, each taking explicit key and IV bytes.
 */
namespace MiriTro.Interfaces
{
    public interface IDESCryptoService
    {
        byte[] Decrypt(byte[] encryptedData, byte[] keyData, byte[] ivData);
        byte[] Encrypt(byte[] unencryptedData, byte[] keyData, byte[] ivData);
    }
}

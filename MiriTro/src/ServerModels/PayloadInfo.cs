/*
 * Wraps a byte payload with flags recording whether it is compressed and whether it is encrypted.
 */
namespace MiriTro.ServerModels
{
  public class PayloadInfo
  {
    public bool Compressed { get; set; }
    public byte[] Data { get; set; }
    public bool Encrypted { get; set; }
  }
}

/*
 * Camera scan contract with one async Scan that yields a ZXing Result.
 */
using System.Threading.Tasks;
using ZXing;

namespace MiriTro.Interfaces
{
    public interface ICameraBarcodeScannerService
    {
        Task<Result> Scan();
    }
}

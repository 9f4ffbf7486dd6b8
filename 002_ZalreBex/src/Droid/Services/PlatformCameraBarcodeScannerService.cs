using System.Threading.Tasks;
using ZXing;
using ZXing.Mobile;
using MiriTro.Interfaces;

namespace ZalreBex.Droid.Services
{
    internal class PlatformCameraBarcodeScannerService : CameraBarcodeScannerService
    {
        public override Task<Result> Scan()
        {
            return new MobileBarcodeScanner().Scan(CameraBarcodeScannerService.BarcodeScanningOptions);
        }
    }
}

/*
 * Each Scan call creates a new ZXing MobileBarcodeScanner and runs it with the shared options held
 * by the base service, returning its result task.
 */
using System.Threading.Tasks;
using ZXing;
using ZXing.Mobile;
using MiriTro.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(ZalreBex.Droid.Services.PlatformCameraBarcodeScannerService))]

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

// Stand-in for ZXing.Net.Mobile (not served by NuGet): the scanner takes a picture from the camera
// stand-in and hands it on to ZXing.Net to decode.
using System.Collections.Generic;
using System.Threading.Tasks;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Stubs.Devices;
using ZXing.Common;

namespace ZXing.Mobile
{
    public class CameraResolution
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public delegate CameraResolution CameraResolutionSelectorDelegate(List<CameraResolution> availableResolutions);

    public class MobileBarcodeScanningOptions
    {
        public bool UseNativeScanning { get; set; }
        public bool? TryHarder { get; set; }
        public List<BarcodeFormat> PossibleFormats { get; set; }
        public CameraResolutionSelectorDelegate CameraResolutionSelector { get; set; }
    }

    public class MobileBarcodeScanner
    {
        /// <summary>
        /// Unlike ZXing.Net.Mobile, which scans live camera frames until it reads a code, this stub
        /// decodes one picture and ignores UseNativeScanning and CameraResolutionSelector.
        /// </summary>
        public async Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            var file = await Camera.TakePictureAsync();
            if (file == null)
                return null;

            using var image = Image.Load<Rgba32>(file);
            var pixels = new byte[image.Width * image.Height * 4];
            image.CopyPixelDataTo(pixels);
            var reader = new BarcodeReaderGeneric
            {
                Options = new DecodingOptions { TryHarder = options.TryHarder ?? false, PossibleFormats = options.PossibleFormats }
            };
            return reader.Decode(new RGBLuminanceSource(pixels, image.Width, image.Height, RGBLuminanceSource.BitmapFormat.RGBA32));
        }
    }
}

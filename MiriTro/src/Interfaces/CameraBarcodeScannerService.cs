/*
 * Base for platform barcode scanners that share one static set of ZXing.Mobile scanning options:
 * native scanning, the slower but more thorough TryHarder decoding, nine accepted barcode formats
 * and a camera resolution picker. Subclasses supply Scan, which returns a task for the decoded
 * ZXing result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZXing;
using ZXing.Mobile;

namespace MiriTro.Interfaces
{
    public abstract class CameraBarcodeScannerService : ICameraBarcodeScannerService
    {
        private const int MIN_CAMERA_RESOLUTION_WIDTH = 1920;
        private const int MIN_CAMERA_RESOLUTION_HEIGHT = 1080;

        protected static readonly MobileBarcodeScanningOptions BarcodeScanningOptions = new MobileBarcodeScanningOptions
        {
            UseNativeScanning = true,
            TryHarder = true,
            PossibleFormats = GetPossibleFormats(),
            CameraResolutionSelector = SelectCameraResolution
        };

        public abstract Task<Result> Scan();

        private static List<BarcodeFormat> GetPossibleFormats()
        {
            return new List<BarcodeFormat>
            {
                BarcodeFormat.CODE_128,
                BarcodeFormat.CODE_39,
                BarcodeFormat.CODE_93,
                BarcodeFormat.EAN_13,
                BarcodeFormat.EAN_8,
                BarcodeFormat.PDF_417,
                BarcodeFormat.UPC_E,
                BarcodeFormat.AZTEC,
                BarcodeFormat.QR_CODE
            };
        }

        /// <summary>
        /// Takes the first resolution in list order that is at least 1920 by 1080, which is not
        /// always the smallest one that qualifies; e.g. from 1280x720, 2560x1440, 1920x1080 it
        /// picks 2560x1440.
        /// </summary>
        private static CameraResolution SelectCameraResolution(List<CameraResolution> availableResolutions)
        {
            var resolution = availableResolutions
                .Where((r) => r.Width >= MIN_CAMERA_RESOLUTION_WIDTH && r.Height >= MIN_CAMERA_RESOLUTION_HEIGHT)
                .FirstOrDefault();

            // If a resolution of the required size was not found, use the largest available instead.
            if (resolution == null)
            {
                // Ranks by width alone; e.g. from 640x480 and 1280x720 it returns 1280x720, and an
                // empty list yields null.
                resolution = availableResolutions
                    .OrderByDescending((r) => r.Width)
                    .FirstOrDefault();
            }

            return resolution;
        }
    }
}

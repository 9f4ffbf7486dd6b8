/*
 * Provides a singleton that, only on devices whose manufacturer is "Alien", registers the Alien
 * barcode and RFID services with Xamarin.Forms DependencyService and drives them from the F9
 * hardware key. Instance is created lazily under a lock and is null on other devices, so callers
 * must check it before use. Init must run before the key handlers, since they use the services it
 * stores. Pressing F9 tries RFID first and falls back to barcode, and releasing F9 stops both.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using MiriTro.Interfaces;
using Keycode = Android.Views.Keycode;

namespace MiriTro.Alien
{
    public class AlienManager
    {
        static readonly object _instanceLock = new object();
        static AlienManager _instance = null;
        static bool _initialized = false;

        AlienBarcodeScannerService _barcodeScanner;
        AlienRFIDScannerService    _rfidScanner;

        static bool Supported { get { return Build.Manufacturer == "Alien"; } }

        public static AlienManager Instance
        {
            get
            {
                lock (_instanceLock)
                {
                    // _initialized is set even on unsupported devices, so the manufacturer check
                    // runs once and later calls return null without retrying.
                    if (!_initialized)
                    {
                        _initialized = true;
                        if (Supported)
                            _instance = new AlienManager();
                    }

                    return _instance;
                }
            }
        }

        public AlienManager()
        {
        }

        public void Init(Activity activity)
        {
            Xamarin.Forms.DependencyService.Register<IBarcodeScannerService, AlienBarcodeScannerService>();
            // DependencyService.Get returns a shared instance by default, so shared code asking
            // for the interface receives this same initialized object.
            _barcodeScanner = Xamarin.Forms.DependencyService.Get<IBarcodeScannerService>() as AlienBarcodeScannerService;
            _barcodeScanner.Init(activity);
            Xamarin.Forms.DependencyService.Register<IRFIDScannerService, AlienRFIDScannerService>();
            _rfidScanner = Xamarin.Forms.DependencyService.Get<IRFIDScannerService>() as AlienRFIDScannerService;
            _rfidScanner.Init(activity);

            OnResume();
        }

        public void OnResume()
        {
        }

        public void OnPause()
        {
        }
        public void OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            switch (keyCode)
            {
                case Keycode.F9:
                    // Auto-repeat events from a held key are ignored, so reading is started only
                    // on the first press.
                    if (e.RepeatCount != 0)
                        break;
                    // BeginRead returns false when no RFID inventory could start, and only then is
                    // barcode reading tried.
                    if (!_rfidScanner.BeginRead())
                        _barcodeScanner.BeginRead();
                break;
            }
        }

        public void OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            switch (keyCode)
            {
                case Keycode.F9:
                    // Both readers are stopped on release whichever one started, and each EndRead
                    // returns early when its reader is idle.
                    _rfidScanner?.EndRead();
                    _barcodeScanner.EndRead();
                break;
            }
        }
    }
}

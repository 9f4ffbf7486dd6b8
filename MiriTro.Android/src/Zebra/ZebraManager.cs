/*
 * Holds at most one manager per process and creates it only on devices whose build brand is Zebra,
 * so Instance is null elsewhere. It creates the barcode and RFID scanner services once, registers
 * them with the Xamarin.Forms DependencyService, and forwards activity lifecycle and trigger key
 * events to them. A setting can disable the native reader; changing it shuts both services down
 * and re-runs OnResume. Exceptions from forwarded calls are logged rather than rethrown.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using MiriTro.Interfaces;
using MiriTro.Managers;
using Xamarin.Forms;
using Activity = Android.App.Activity;

namespace MiriTro.Zebra
{
    public class ZebraManager
    {
        /// <summary>
        /// OnKeyDown and OnKeyUp ignore every key whose code differs from this one.
        /// </summary>
        private const int ScanTriggerKeyCode = 10036;

        //Singleton
        private readonly static object _instanceLock = new object();
        private static ZebraManager _instance = null;
        /// <summary>
        /// Kept apart from _instance so that on non-Zebra devices, where _instance stays null, the
        /// brand check is not repeated on every access.
        /// </summary>
        private static bool _initialized = false;

        private ZebraBarcodeScannerService _barcodeScanner;
        private ZebraRFIDScannerService _rfidScanner;

        private Activity _activity;

        private static bool Supported => Build.Brand == "Zebra";

        /// <summary>
        /// Subscribes once per process to changes of the disable setting.
        /// </summary>
        static ZebraManager()
        {
            SettingsManager.DisableZebraNativeReader.OnValueChanged += DisableZebraNativeReader_OnValueChanged;
        }

        public static ZebraManager Instance
        {
            get
            {
                // The lock ensures the instance is created only once, even when threads race on
                // first access.
                lock (_instanceLock)
                {
                    if (!_initialized)
                    {
                        _initialized = true;
                        if (Supported) _instance = new ZebraManager();
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        /// If the setting now disables the reader, Init fails and both services stay down.
        /// Otherwise the existing service objects are reused and their OnResume restarts EMDK.
        /// </summary>
        private static void DisableZebraNativeReader_OnValueChanged(object sender, EventArgs e)
        {
            Instance?._barcodeScanner?.Shutdown();
            Instance?._rfidScanner?.Shutdown();

            Instance?.OnResume();
        }

        public void Init(Activity activity)
        {
            _activity = activity;
            // Init returns false when the reader is disabled or no activity is set, and the
            // services are then not resumed.
            if (Init()) OnResume();
        }

        /// <summary>
        /// Creates and registers each service only once; later calls just re-check the setting and
        /// activity. A true result means the services exist and may be resumed.
        /// </summary>
        private bool Init()
        {
            if (SettingsManager.DisableZebraNativeReader.Value)
                return false;

            if (_activity == null)
                return false;

            if (_barcodeScanner == null)
            {
                _barcodeScanner = new ZebraBarcodeScannerService();
                _barcodeScanner.Init(_activity);
                DependencyService.RegisterSingleton<IBarcodeScannerService>(_barcodeScanner);
            }

            if (_rfidScanner == null)
            {
                _rfidScanner = new ZebraRFIDScannerService();
                _rfidScanner.Init(_activity);
                DependencyService.RegisterSingleton<IRFIDScannerService>(_rfidScanner);
            }

            return true;
        }

        public void OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            try
            {
                //Zebra 1
                if ((int)keyCode != ScanTriggerKeyCode) return;
                if (e.RepeatCount != 0) return; //Do not activate scanner repeatedly while it's being held.
                _barcodeScanner?.BeginRead();
            }
            catch (System.Exception ex) { LogManager.Error(ex, nameof(ZebraManager) + "::" + nameof(OnKeyDown)); }
        }

        /// <summary>
        /// Needs no repeat check, because EndRead returns at once when no read is active.
        /// </summary>
        public void OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            try
            {
                //Zebra 1
                if ((int)keyCode != ScanTriggerKeyCode) return;
                _barcodeScanner?.EndRead();
            }
            catch (System.Exception ex) { LogManager.Error(ex, nameof(ZebraManager) + "::" + nameof(OnKeyUp)); }
        }

        public void OnPause()
        {
            try
            {
                _barcodeScanner?.OnPause();
                _rfidScanner?.OnPause();
            }
            catch (System.Exception ex) { LogManager.Error(ex, nameof(ZebraManager) + "::" + nameof(OnPause)); }
        }

        /// <summary>
        /// Goes through Init so services skipped at startup while the setting was on are created
        /// once it is turned off.
        /// </summary>
        public void OnResume()
        {
            try
            {
                if (!Init()) return;
                _barcodeScanner?.OnResume();
                _rfidScanner?.OnResume();
            }
            catch (System.Exception ex) { LogManager.Error(ex, nameof(ZebraManager) + "::" + nameof(OnResume)); }
        }
    }
}

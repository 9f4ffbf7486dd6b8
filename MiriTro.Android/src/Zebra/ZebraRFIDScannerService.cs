/*
 * Forwards RFID source queries, activation and lifecycle calls to a ZebraRFIDScanner created on
 * first use, unless the DisableZebraNativeReader setting is on. While no scanner exists and the
 * setting is on, every call does nothing and RFIDSource reports Disabled.
 */
using System;
using Android.App;
using MiriTro.Interfaces;
using MiriTro.Managers;

namespace MiriTro.Zebra
{
    internal class ZebraRFIDScannerService : IRFIDScannerService
    {
        public RFIDSource RFIDSource => GetRFIDScanner()?.RFIDSource ?? RFIDSource.Disabled;

        public void Init(Activity activity)
        {
            _activity = activity ?? throw new ArgumentNullException(nameof(activity));
        }

        /// <summary>
        /// Disposes and clears the scanner, so a later call creates a fresh one if the setting
        /// allows.
        /// </summary>
        public void Shutdown()
        {
            if (_rfidScanner != null)
            {
                _rfidScanner.Dispose();
                _rfidScanner = null;
            }
        }

        public void Activate(IMiriTroPage form, Action<RFIDEventArgs> callback)
        {
            GetRFIDScanner()?.Activate(form, callback);
        }

        public void Deactivate(IMiriTroPage form)
        {
            GetRFIDScanner()?.Deactivate(form);
        }

        public void OnResume()
        {
            GetRFIDScanner()?.OnResume();
        }

        public void OnPause()
        {
            GetRFIDScanner()?.OnPause();
        }

        private ZebraRFIDScanner? GetRFIDScanner()
        {
            // The setting is checked only while no scanner exists; a scanner created earlier is
            // kept even if the setting is later turned on.
            if (_rfidScanner == null && !SettingsManager.DisableZebraNativeReader.Value)
            {
                _rfidScanner = new ZebraRFIDScanner();
                _rfidScanner.Init();
            }
            return _rfidScanner;
        }

        private Activity _activity;
        private ZebraRFIDScanner? _rfidScanner;
    }
}

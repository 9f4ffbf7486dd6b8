/*
 * Exposes the Alien RFID reader to shared code and forwards each tag read to an RFID dispatcher
 * that delivers it to the active page. Init creates the dispatcher and tries once to open the
 * reader. If opening fails, BeginRead retries it on each call. BeginRead starts an inventory with
 * this object as callback, so every tag arrives in OnTagRead, and EndRead stops it. RFIDSource
 * describes the reader and takes the device id from IVersionInfoService.
 */
using System;
using Android.App;
using MiriTro.Managers;
using MiriTro.Interfaces;

using Com.Alien.Rfid;
using RFID = Com.Alien.Rfid.RFID;
using Math = System.Math;
namespace MiriTro.Alien
{
    internal class AlienRFIDScannerService : Java.Lang.Object, IRFIDScannerService, IRFIDCallback
    {
        // Properties
        public RFIDSource RFIDSource { get; private set; } = new RFIDSource()
        {
            ManufacturerName               = "Alien",
            ReaderModelName                = "ALR-H450",
            ReaderHardwareIdentification   = Xamarin.Forms.DependencyService.Get<IVersionInfoService>().DeviceId,
            ReaderName                     = "ALR-H450",
            AntennaHardwareIdentification  = "0",
            AntennaName                    = "ALR-H450 Antenna",
        };

        // Methods

        public            void Activate(IMiriTroPage form, Action<RFIDEventArgs> callback) => _rfidDispatcher.Activate(form, callback);
        public            void Deactivate (IMiriTroPage form)                              => _rfidDispatcher.Deactivate(form);

        public void Init(Activity activity)
        {
            // Repeated Init calls are ignored once an activity is set.
            if (_activity != null)
                return;

            _activity     = activity ?? throw new ArgumentNullException(nameof(activity));
            _rfidDispatcher = new RFIDDispatcher();

            // The result is discarded here; a failed open is retried by BeginRead.
            Create();
        }

        /// <summary>
        /// Opens the reader only when it is not open yet; any exception during the open yields
        /// false and leaves _rfid null.
        /// </summary>
        private bool Create()
        {
            try
            {
                if (_rfid == null)
                    _rfid = RFID.Open();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only when an inventory was actually started; AlienManager falls back to
        /// barcode scanning on false.
        /// </summary>
        public bool BeginRead()
        {
            if (!_rfidDispatcher.CanDispatch())
                return false;
            if (!Create())
                return false;

            if (_rfid == null)
                return false;

            if (_rfid.IsRunning)
                return false;

            _rfid.Inventory(this);
            return true;
        }

        public void EndRead()
        {
            if (_rfid == null)
                return;

            if (!_rfid.IsRunning)
                return;

            _rfid.Stop();
        }

        /// <summary>
        /// The reader is closed only on explicit disposal; when called from the finalizer the
        /// reference is simply dropped. Pages registered with the dispatcher are deactivated before
        /// it is released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_rfid != null)
            {
                if (disposing)
                    _rfid.Close();
                _rfid = null;
            }

            if (_rfidDispatcher != null)
            {
                _rfidDispatcher.DeactivateAll();
                _rfidDispatcher = null;
            }

            base.Dispose(disposing);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// RSSI is rounded to one decimal before dispatch, for example -54.27 becomes -54.3.
        /// </summary>
        public void OnTagRead(Tag tag) => _rfidDispatcher.DispatchRFID(tag.EPC, Math.Round(tag.RSSI, 1));

        #region Variables

        private Activity        _activity;
        private RFIDDispatcher  _rfidDispatcher;
        private RFIDReader      _rfid           = null;

        #endregion
    }
}

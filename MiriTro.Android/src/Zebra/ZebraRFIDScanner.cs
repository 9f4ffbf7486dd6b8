using System;
using System.Linq;
using Android.App;
using Com.Zebra.Rfid.Api3;
using MiriTro.Interfaces;
using MiriTro.Managers;

namespace MiriTro.Zebra
{
    /// <summary>
    /// RFID through a Zebra RFID sled, dispatched to the activated page like the Alien reader's
    /// tags. Init connects the first sled that the Zebra RFID SDK finds and listens for its trigger
    /// and tag reads: the trigger pressed starts an inventory, released stops it. While no sled is
    /// connected (none found, or the activity paused) the scanner has no source, which callers
    /// treat as no RFID.
    /// </summary>
    internal class ZebraRFIDScanner : Java.Lang.Object, IRfidEventsListener
    {
        private RFIDDispatcher _rfidDispatcher;
        private Readers _readers;
        private ReaderDevice _readerDevice;

        private RFIDReader Reader => _readerDevice?.RFIDReader;

        public RFIDSource RFIDSource => Reader?.IsConnected != true ? RFIDSource.Disabled : new RFIDSource()
        {
            ManufacturerName               = "Zebra",
            ReaderModelName                = Reader.ReaderCapabilities.ModelName,
            ReaderHardwareIdentification   = _readerDevice.Address,
            ReaderName                     = _readerDevice.Name,
            AntennaHardwareIdentification  = "1",
            AntennaName                    = Reader.ReaderCapabilities.ModelName + " Antenna",
        };

        public void Init()
        {
            _rfidDispatcher ??= new RFIDDispatcher();
            try
            {
                _readers ??= new Readers(Application.Context, ENUM_TRANSPORT.ServiceSerial);
                _readerDevice ??= _readers.GetAvailableRFIDReaderList().FirstOrDefault();
                Connect();
            }
            catch (Exception ex) { LogManager.Error(ex, nameof(ZebraRFIDScanner) + "::" + nameof(Init)); }
        }

        private void Connect()
        {
            if (Reader == null || Reader.IsConnected)
                return;

            Reader.Connect();
            Reader.Events.AddEventsListener(this);
            Reader.Events.SetHandheldEvent(true);
            Reader.Events.SetTagReadEvent(true);
        }

        /// <summary>Stops a running inventory and gives the sled free for other apps.</summary>
        private void Disconnect()
        {
            if (Reader?.IsConnected != true)
                return;

            Reader.Actions.Inventory.Stop();
            Reader.Events.RemoveEventsListener(this);
            Reader.Disconnect();
        }

        public void Activate(IMiriTroPage form, Action<RFIDEventArgs> callback) => _rfidDispatcher.Activate(form, callback);

        public void Deactivate(IMiriTroPage form) => _rfidDispatcher.Deactivate(form);

        public void OnResume()
        {
            try { Connect(); }
            catch (Exception ex) { LogManager.Error(ex, nameof(ZebraRFIDScanner) + "::" + nameof(OnResume)); }
        }

        public void OnPause()
        {
            try { Disconnect(); }
            catch (Exception ex) { LogManager.Error(ex, nameof(ZebraRFIDScanner) + "::" + nameof(OnPause)); }
        }

        /// <summary>Called on the SDK's event thread for the sled's trigger.</summary>
        public void EventStatusNotify(RfidStatusEvents rfidStatusEvents)
        {
            try
            {
                if (rfidStatusEvents.StatusEventData.StatusEventType != STATUS_EVENT_TYPE.HandheldTriggerEvent)
                    return;

                if (rfidStatusEvents.StatusEventData.HandheldTriggerEventData.HandheldEvent == HANDHELD_TRIGGER_EVENT_TYPE.HandheldTriggerPressed)
                    Reader.Actions.Inventory.Perform();
                else
                    Reader.Actions.Inventory.Stop();
            }
            catch (Exception ex) { LogManager.Error(ex, nameof(ZebraRFIDScanner) + "::" + nameof(EventStatusNotify)); }
        }

        /// <summary>
        /// Called on the SDK's event thread when tags were read; the sled reports RSSI in whole dBm.
        /// </summary>
        public void EventReadNotify(RfidReadEvents e)
        {
            var tags = Reader?.Actions.GetReadTags(100);
            if (tags != null)
                _rfidDispatcher?.DispatchRFID(tags.Select(t => (t.TagID, (double)t.PeakRSSI)));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                OnPause();
                _readers?.Dispose();
            }
            _readers = null;
            _readerDevice = null;

            _rfidDispatcher?.DeactivateAll();
            _rfidDispatcher = null;

            base.Dispose(disposing);
        }
    }
}

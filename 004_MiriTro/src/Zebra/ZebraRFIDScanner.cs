using System;
using MiriTro.Interfaces;
using MiriTro.Managers;

namespace MiriTro.Zebra
{
    /// <summary>
    /// RFID through a Zebra RFID sled, dispatched to the activated page like the Alien reader's
    /// tags. The Zebra RFID SDK that connects a sled is not part of the app, so no sled is ever
    /// connected: the scanner has no source (callers then treat RFID as unavailable) and reads no
    /// tags.
    /// </summary>
    internal class ZebraRFIDScanner : IDisposable
    {
        private RFIDDispatcher _rfidDispatcher;

        public RFIDSource RFIDSource => null;

        public void Init()
        {
            _rfidDispatcher ??= new RFIDDispatcher();
        }

        public void Activate(IMiriTroPage form, Action<RFIDEventArgs> callback) => _rfidDispatcher.Activate(form, callback);

        public void Deactivate(IMiriTroPage form) => _rfidDispatcher.Deactivate(form);

        public void OnResume()
        {
        }

        public void OnPause()
        {
        }

        public void Dispose()
        {
            _rfidDispatcher?.DeactivateAll();
            _rfidDispatcher = null;
        }
    }
}

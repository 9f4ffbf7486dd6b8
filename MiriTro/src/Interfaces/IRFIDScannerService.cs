/*
 * An RFID source, plus per-page activation with an RFIDEventArgs callback and per-page
 * deactivation.
 */
using System;

namespace MiriTro.Interfaces
{
    public interface IRFIDScannerService
    {
        RFIDSource RFIDSource { get; }

        void Activate(IMiriTroPage form, Action<RFIDEventArgs> callback);
        void Deactivate(IMiriTroPage form);
    }
}

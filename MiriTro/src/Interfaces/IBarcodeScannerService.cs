/*
 * Turns scanning on for a page with a string callback, and off again for that page.
 */
using System;

namespace MiriTro.Interfaces
{
    public interface IBarcodeScannerService
    {
        void Activate(IMiriTroPage form, Action<string> callback);
        void Deactivate(IMiriTroPage form);
    }
}

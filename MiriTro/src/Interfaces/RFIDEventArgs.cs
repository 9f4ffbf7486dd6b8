/*
 * Event data for one RFID read, holding the tag's EPC and RSSI as settable properties.
 */
using System;

namespace MiriTro.Interfaces
{
    public class RFIDEventArgs : EventArgs
    {
        public RFIDEventArgs(string epc, double rssi)
        {
            EPC = epc;
            RSSI = rssi;
        }

        public string EPC { get; set; }
        public double RSSI { get; set; }
    }
}

namespace MiriTro.Interfaces
{
    /// <summary>
    /// Describes which reader and antenna a tag read came from.
    /// </summary>
    public class RFIDSource
    {
        /// <summary>
        /// A reader that is turned off has no source, which callers treat as no RFID.
        /// </summary>
        public static RFIDSource Disabled => null;

        public string ManufacturerName { get; set; }
        public string ReaderModelName { get; set; }
        public string ReaderHardwareIdentification { get; set; }
        public string ReaderName { get; set; }
        public string AntennaHardwareIdentification { get; set; }
        public string AntennaName { get; set; }
    }
}

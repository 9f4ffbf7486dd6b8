/*
 * Name, byte size and last-modified time of one cached file.
 */
using System;

namespace MiriTro.Interfaces
{
    public class FileInfo
    {
        public string FileName { get; set; }

        public long Size { get; set; }
        public DateTime ModifiedDate { get; set; }
    }
}

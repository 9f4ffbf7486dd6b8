/*
 * Detects an image's format by comparing its leading bytes with a fixed table of signatures. The
 * file-path and byte-array overloads both funnel into the stream overload. That overload reads
 * from position 0 one byte at a time and narrows a list of candidate signatures until one matches
 * in full. A missing file, a stream that cannot be read or seeked, or bytes matching no signature
 * all yield UNKNOWN rather than an exception.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace MiriTro.Managers
{
    public class ImageFormatManager
    {
        /// <summary>
        /// Returns null instead of throwing when no file exists, which GetImageFormat(string) turns
        /// into UNKNOWN.
        /// </summary>
        public static byte[] LoadFileRawBytes(string filePath)
        {
            if (File.Exists(filePath))
            {
                return File.ReadAllBytes(filePath);
            }
            return null;
        }

        public static ImageFormats GetImageFormat(string filePath)
        {
            var rawBytes = LoadFileRawBytes(filePath);
            if (rawBytes == null)
            {
                return ImageFormats.UNKNOWN;
            }
            return GetImageFormat(rawBytes);
        }

        #region Get Image Format

        public enum ImageFormats
        {
            /// <summary>
            /// Windows bitmap
            /// </summary>
            BMP,
            /// <summary>
            /// Joint Photographic Experts Group image (photo)
            /// </summary>
            JPG,
            /// <summary>
            /// Graphics Interchange Format (animated image)
            /// </summary>
            GIF,
            /// <summary>
            /// Tagged Image Format File (image or photo)
            /// </summary>
            TIFF,
            /// <summary>
            /// Portable Network Graphics (image or photo)
            /// </summary>
            PNG,
            /// <summary>
            /// Unknown Format
            /// </summary>
            UNKNOWN
        }

        private class ImageHeader
        {
            public readonly byte[] Bytes;
            public readonly ImageFormats Format;

            public ImageHeader(ImageFormats format, byte[] bytes)
            {
                Format = format;
                Bytes = bytes;
            }
        }

        /// <summary>
        /// Signatures are matched from offset 0. A format may appear more than once when several
        /// prefixes identify it, as TIFF and JPG do here.
        /// </summary>
        private static readonly ImageHeader[] IMAGE_HEADERS = new ImageHeader[]
        {
            new ImageHeader(ImageFormats.BMP, Encoding.ASCII.GetBytes("BM")),
            new ImageHeader(ImageFormats.GIF, Encoding.ASCII.GetBytes("GIF")),
            new ImageHeader(ImageFormats.PNG, new byte[] { 137, 80, 78, 71 }),
            new ImageHeader(ImageFormats.TIFF, new byte[] { 73, 73, 42 }),
            new ImageHeader(ImageFormats.TIFF, new byte[] { 77, 77, 42 }),
            new ImageHeader(ImageFormats.JPG, new byte[] { 255, 216, 255, 224 }),
            new ImageHeader(ImageFormats.JPG, new byte[] { 255, 216, 255, 225 })
        };

        /// <summary>
        /// Must stay after IMAGE_HEADERS because static initializers run in textual order. It caps
        /// how many bytes are read, here the 4 of the longest signatures.
        /// </summary>
        private static readonly int MAX_BYTES = IMAGE_HEADERS.Select(h => h.Bytes.Length).Max();

        public static ImageFormats GetImageFormat(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream(data))
            {
                return GetImageFormat(ms);
            }
        }

        public static ImageFormats GetImageFormat(Stream stream)
        {
            try
            {
                List<ImageHeader> headers = IMAGE_HEADERS.ToList();
                // Seeking to the start makes the result independent of where the caller left the
                // stream. A stream that cannot seek throws here and ends in the catch.
                stream.Position = 0;
                for (int index = 0; index < MAX_BYTES; index++)
                {
                    if (headers.Count == 0)
                    {
                        break;
                    }

                    var bit = stream.ReadByte();

                    if (bit == -1)
                    {
                        break;
                    }

                    // Walks backwards so RemoveAt does not shift entries not yet visited. A header
                    // returns once its last byte matches, and any header whose byte differs is
                    // dropped, so none outlives its own length. Example: for data starting with
                    // "BM", index 0 keeps BMP and drops headers with another first byte, and index
                    // 1 returns BMP.
                    for (int i = headers.Count - 1; i >= 0; i--)
                    {
                        var header = headers[i];
                        if (index == header.Bytes.Length - 1 && header.Bytes[index] == bit)
                        {
                            // On success the stream is left just after the matched bytes, not
                            // rewound.
                            return header.Format;
                        }
                        else if (index > header.Bytes.Length || header.Bytes[index] != bit)
                        {
                            headers.RemoveAt(i);
                        }
                    }
                }
            }
            catch
            {
                // Rewinds so the caller can still read from the start; if even that fails, the
                // error is ignored.
                try
                {
                    stream.Position = 0;
                }
                catch { }
            }
            return ImageFormats.UNKNOWN;
        }
        #endregion
    }
}

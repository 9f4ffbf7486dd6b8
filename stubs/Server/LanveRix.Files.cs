// Replacement server: uploaded e-documents kept in the data folder and served back, reports as a
// plain generated PDF of a query's rows, graphics and record pictures, and the plain GETs
// (MobileApp/Version.txt, the update package, Graphics/...).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Stubs.Server
{
    public partial class LanveRix
    {
        private string Folder(string name)
        {
            var folder = Path.Combine(_dataFolder, name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static string SafeName(string fileName) => string.Concat(Path.GetFileName(fileName ?? "file").Split(Path.GetInvalidFileNameChars()));

        private int StoreDocument(string category, string fileName, string path, string user) =>
            Convert.ToInt32(_store.Scalar("INSERT INTO EDocuments (Category, FileName, Path, UserName, Uploaded) VALUES (@category, @name, @path, @user, @now) RETURNING ID",
                Store.Args(("category", category), ("name", SafeName(fileName)), ("path", path), ("user", user), ("now", Now()))));

        private object UploadEDocument(Call call)
        {
            var path = Path.Combine(Folder("edocs"), Guid.NewGuid() + "_" + SafeName(call.String("FileName")));
            File.WriteAllBytes(path, Convert.FromBase64String(call.String("Data") ?? ""));
            StoreDocument(call.String("ItemID"), call.String("FileName"), path, call.UserName);
            return null;
        }

        /// <summary>A first chunk that already holds the whole file is stored at once, and no upload key is given.</summary>
        private object UploadEDocumentStart(Call call)
        {
            var data = Convert.FromBase64String(call.String("Data") ?? "");
            var size = call.Body.Value<long>("Size");
            if (data.Length >= size)
            {
                UploadEDocument(call);
                return Guid.Empty;
            }
            var key = Guid.NewGuid();
            var path = Path.Combine(Folder("uploads"), key.ToString());
            File.WriteAllBytes(path, data);
            _store.Execute("INSERT INTO Uploads (Key, Category, FileName, Size, Path) VALUES (@key, @category, @name, @size, @path)",
                Store.Args(("key", key.ToString()), ("category", call.String("ItemID")), ("name", call.String("FileName")), ("size", size), ("path", path)));
            return key;
        }

        /// <summary>True on the chunk that completes the declared size; the document is then stored.</summary>
        private object UploadEDocumentAppend(Call call)
        {
            var upload = _store.Row("SELECT * FROM Uploads WHERE Key = @key", Store.Args(("key", call.String("Key"))))
                ?? throw new Fault("GenericFault", "Unknown upload");
            var path = (string)upload["Path"];
            using (var file = new FileStream(path, FileMode.Append))
                file.Write(Convert.FromBase64String(call.String("Data") ?? ""));
            if (new FileInfo(path).Length < Convert.ToInt64(upload["Size"]))
                return false;
            var stored = Path.Combine(Folder("edocs"), Guid.NewGuid() + "_" + SafeName((string)upload["FileName"]));
            File.Move(path, stored);
            StoreDocument((string)upload["Category"], (string)upload["FileName"], stored, call.UserName);
            _store.Execute("DELETE FROM Uploads WHERE Key = @key", Store.Args(("key", call.String("Key"))));
            return true;
        }

        private object UploadEDocumentAbort(Call call)
        {
            var upload = _store.Row("SELECT Path FROM Uploads WHERE Key = @key", Store.Args(("key", call.String("Key"))));
            if (upload != null)
                File.Delete((string)upload["Path"]);
            _store.Execute("DELETE FROM Uploads WHERE Key = @key", Store.Args(("key", call.String("Key"))));
            return null;
        }

        private FileResult Document(string id)
        {
            var document = int.TryParse(id, out var documentID) ? _store.Row("SELECT FileName, Path FROM EDocuments WHERE ID = @id", Store.Args(("id", documentID))) : null;
            // A seeded document's path is relative to the data folder.
            var path = document == null ? null : Path.Combine(_dataFolder, (string)document["Path"]);
            if (path == null || !File.Exists(path))
                throw new Fault("GenericFault", $"Unknown document {id}", new JObject { ["Title"] = "Document", ["Message"] = $"There is no document {id}" });
            return new FileResult(File.ReadAllBytes(path), (string)document["FileName"]);
        }

        private object DownloadData(Call call) => call.String("DataType") switch
        {
            "EDocument" => Document(call.String("DataID")),
            var other => throw new Fault("UnsupportedFault", $"Unknown data type {other}")
        };

        /// <summary>The named report's rows as a PDF: a title, the column names, then a line a row.</summary>
        private byte[] Report(string name, string title)
        {
            var sql = _app.Reports.GetValueOrDefault(name ?? "") ?? throw new Fault("GenericFault", $"Unknown report {name}");
            var (columns, rows) = _store.Query(sql);
            var lines = new List<string> { title, "", string.Join("   ", columns) };
            lines.AddRange(rows.Select(r => string.Join("   ", r.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)))));
            return Pdf(lines);
        }

        private static byte[] Pdf(IReadOnlyList<string> lines)
        {
            static string Escape(string text) => text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            var content = new StringBuilder("BT /F1 11 Tf 50 800 Td 14 TL\n");
            foreach (var line in lines)
                content.Append('(').Append(Escape(line)).Append(") '\n");
            content.Append("ET");
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 5 0 R >> >> /Contents 4 0 R >>",
                $"<< /Length {Encoding.Latin1.GetByteCount(content.ToString())} >>\nstream\n{content}\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Length; i++)
            {
                offsets.Add(Encoding.Latin1.GetByteCount(pdf.ToString()));
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            var xref = Encoding.Latin1.GetByteCount(pdf.ToString());
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets)
                pdf.Append($"{offset:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }

        /// <summary>A graphic app.json names, drawn as a square of its colour; null for any other name.</summary>
        private byte[] Graphic(string name)
        {
            var key = Path.GetFileNameWithoutExtension(name ?? "");
            return _app.Server["Graphics"]?[key] is JToken colour ? Png(64, Convert.ToUInt32(colour.Value<string>().TrimStart('#'), 16)) : null;
        }

        private static uint Crc32(ReadOnlySpan<byte> data)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in data)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }

        private static byte[] Png(int size, uint rgb)
        {
            static byte[] Chunk(string type, byte[] data)
            {
                var chunk = new byte[data.Length + 12];
                System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(chunk, data.Length);
                Encoding.ASCII.GetBytes(type).CopyTo(chunk, 4);
                data.CopyTo(chunk, 8);
                System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(chunk.AsSpan(chunk.Length - 4), Crc32(chunk.AsSpan(4, data.Length + 4)));
                return chunk;
            }
            var header = new byte[13];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header, size);
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), size);
            header[8] = 8;
            header[9] = 2;
            var raw = new MemoryStream();
            for (var y = 0; y < size; y++)
            {
                raw.WriteByte(0);
                for (var x = 0; x < size; x++)
                {
                    raw.WriteByte((byte)(rgb >> 16));
                    raw.WriteByte((byte)(rgb >> 8));
                    raw.WriteByte((byte)rgb);
                }
            }
            var compressed = new MemoryStream();
            using (var zlib = new ZLibStream(compressed, CompressionLevel.Fastest, true))
                raw.WriteTo(zlib);
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            png.Write(Chunk("IHDR", header));
            png.Write(Chunk("IDAT", compressed.ToArray()));
            png.Write(Chunk("IEND", Array.Empty<byte>()));
            return png.ToArray();
        }

        /// <summary>The photo of a record ("Table:ID"), from its Photo column.</summary>
        private byte[] EntityPicture(string id)
        {
            var colon = id?.LastIndexOf(':') ?? -1;
            if (colon <= 0 || !int.TryParse(id.Substring(colon + 1), out var rowID))
                return null;
            try
            {
                return _store.Scalar($"SELECT Photo FROM {Store.Name(id.Substring(0, colon))} WHERE ID = @id", Store.Args(("id", rowID))) as byte[];
            }
            catch (Microsoft.Data.Sqlite.SqliteException)
            {
                return null;
            }
        }

        private async Task GetAsync(HttpContext http, string path)
        {
            byte[] answer = null;
            string type = "application/octet-stream";
            // A published update is its package and its Version.txt in the data folder's MobileApp.
            if (path.StartsWith("/MobileApp/") && File.Exists(Path.Combine(Folder("MobileApp"), SafeName(path.Substring(11)))))
                answer = File.ReadAllBytes(Path.Combine(Folder("MobileApp"), SafeName(path.Substring(11))));
            else if (path == "/MobileApp/Version.txt")
                answer = Encoding.UTF8.GetBytes(_app.Server.Value<string>("AppVersion") ?? "0.0.1");
            if (path.EndsWith(".txt"))
                type = "text/plain";
            else if (path.StartsWith("/Graphics/Entities/"))
                answer = File.Exists(Path.Combine(Folder("entities"), SafeName(Uri.UnescapeDataString(path.Substring(19))))) ? File.ReadAllBytes(Path.Combine(Folder("entities"), SafeName(Uri.UnescapeDataString(path.Substring(19))))) : null;
            else if (path.StartsWith("/Graphics/"))
            {
                answer = Graphic(Uri.UnescapeDataString(path.Substring(10)));
                type = "image/png";
            }
            if (answer == null)
            {
                http.Response.StatusCode = 404;
                return;
            }
            http.Response.ContentType = type;
            await http.Response.Body.WriteAsync(answer);
        }
    }
}

/*
 * Implements file save and load helpers over System.IO, leaving only folder discovery to
 * subclasses. The app, cache and external folders are resolved on first use and cached in static
 * fields shared by all instances and subclasses. Save methods create the parent directory first
 * and return a FileInfo with name, last write time and size read back from disk. Load methods
 * return an empty string or null for a missing file instead of throwing.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;
using MiriTro.Interfaces;
using FileInfo = MiriTro.Interfaces.FileInfo;

namespace ZalreBex.Shared.Services
{
    public abstract class SaveAndLoadBase : ISaveAndLoad
    {
        /// <summary>
        /// Static, so the first value resolved by any instance is used by all of them.
        /// </summary>
        static string _appFolder, _cacheFolder, _externalStorageFolder;
        protected abstract string ResolveCacheFolder();
        protected abstract string ResolveAppFolder();
        protected abstract ValueTask<string> ResolveExternalAppFolder();

        public string AppFolder => _appFolder ?? (_appFolder = ResolveAppFolder());
        public string CacheFolder => _cacheFolder ?? (_cacheFolder = ResolveCacheFolder());



        /// <summary>
        /// A rooted later segment discards the earlier ones. Example: Combine("a", "/b") gives
        /// "/b".
        /// </summary>
        public string Combine(params string[] paths)
        {
            return Path.Combine(paths);
        }

        protected void EnsureDirectoryExists(string filename)
        {
            // A bare file name with no directory part gives an empty directory name, which
            // CreateDirectory rejects with an ArgumentException.
            string directoryname = Path.GetDirectoryName(filename);
            if (!Directory.Exists(directoryname))
                Directory.CreateDirectory(directoryname);
        }

        public async ValueTask<FileInfo> SaveTextAsync(string filename, string text, CancellationToken cancellationToken)
        {
            EnsureDirectoryExists(filename);
            // ConfigureAwait(false) lets the rest of this method run off the caller's
            // synchronization context.
            await File.WriteAllTextAsync(filename, text, cancellationToken).ConfigureAwait(false);
            return CreateFileInfo(filename);
        }

        public FileInfo SaveText(string filename, string text)
        {
            EnsureDirectoryExists(filename);
            File.WriteAllText(filename, text);
            return CreateFileInfo(filename);
        }

        public async ValueTask<string> LoadTextAsync(string filename, CancellationToken cancellationToken)
        {
            // A missing file reads as an empty string, not an exception.
            if (!FileExists(filename))
                return "";
            return await File.ReadAllTextAsync(filename, cancellationToken).ConfigureAwait(false);
        }

        public string LoadText(string filename)
        {
            if (!FileExists(filename))
                return "";
            return File.ReadAllText(filename);
        }

        public async ValueTask<FileInfo> SaveBinaryAsync(string filename, byte[] data, CancellationToken cancellationToken)
        {
            EnsureDirectoryExists(filename);
            await File.WriteAllBytesAsync(filename, data, cancellationToken).ConfigureAwait(false);
            return CreateFileInfo(filename);
        }

        public async ValueTask<FileInfo> SaveBinaryAsync(string filename, Stream stream, CancellationToken cancellationToken)
        {
            EnsureDirectoryExists(filename);
            // FileMode.Create truncates an existing file, and FileShare.Read lets readers open it
            // during the copy; the stream is copied from its current position.
            using var fs = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.Read, 4096, FileOptions.SequentialScan | FileOptions.Asynchronous);
            await stream.CopyToAsync(fs, cancellationToken).ConfigureAwait(false);
            // Flushing before CreateFileInfo ensures the size read back includes all the copied
            // bytes.
            await fs.FlushAsync(cancellationToken).ConfigureAwait(false);
            return CreateFileInfo(filename);
        }

        public FileInfo SaveBinary(string filename, byte[] data)
        {
            EnsureDirectoryExists(filename);
            File.WriteAllBytes(filename, data);
            return CreateFileInfo(filename);
        }

        public async ValueTask<byte[]> LoadBinaryAsync(string filename, CancellationToken cancellationToken)
        {
            // Binary loads return null for a missing file, unlike the text loads, which return an
            // empty string.
            if (!FileExists(filename))
                return null;
            return await File.ReadAllBytesAsync(filename, cancellationToken).ConfigureAwait(false);
        }

        public byte[] LoadBinary(string filename)
        {
            if (!FileExists(filename))
                return null;
            return File.ReadAllBytes(filename);
        }

        protected bool FileExists(string filename)
        {
            return File.Exists(filename);
        }

        public void DeleteFolder(string folder, bool recursive)
        {
            if (Directory.Exists(folder))
            {
                // With recursive false, a folder that is not empty makes Directory.Delete throw an
                // IOException.
                Directory.Delete(folder, recursive);
            }
        }

        private FileInfo CreateFileInfo(string fileName)
        {
            var fileInfo = new System.IO.FileInfo(fileName);
            return new FileInfo
            {
                FileName = fileName,
                ModifiedDate = fileInfo.LastWriteTime,
                Size = fileInfo.Length
            };
        }

        public FileInfo[] GetFiles(string folder)
        {
            List<FileInfo> files = new List<FileInfo>();
            if (Directory.Exists(folder))
            {
                // Includes files in every subfolder; a missing folder gives an empty array.
                foreach (var item in Directory.GetFiles(folder, "*.*", SearchOption.AllDirectories))
                {
                    files.Add(CreateFileInfo(item));
                }
            }

            return files.ToArray();
        }

        public void DeleteFile(string filename)
        {
            try
            {
                // Any exception from the delete is swallowed, including a file vanishing between
                // the check and the delete.
                if (!FileExists(filename))
                    return;
                File.Delete(filename);
            }
            catch
            {
            } // File exists check doesn't always fix this
        }

        public Stream OpenFile(string fileName, FileMode mode, FileAccess access, FileShare share)
        {
            EnsureDirectoryExists(fileName);
            // The caller owns the returned stream and must dispose it.
            return System.IO.File.Open(fileName, mode, access, share);
        }

        public string GetFileName(string path)
        {
            return System.IO.Path.GetFileName(path);
        }

        public async ValueTask<string> GetExternalAppFolder()
        {
            // Cached after the first resolution completes; calls made before then each run
            // ResolveExternalAppFolder.
            return _externalStorageFolder ?? (_externalStorageFolder = await ResolveExternalAppFolder());
        }

        public string GetExtension(string fileName)
        {
            // The result keeps the leading dot. Example: "a/b.pdf" gives ".pdf".
            return System.IO.Path.GetExtension(fileName);

        }
    }
}

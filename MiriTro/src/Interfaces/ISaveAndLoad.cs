/*
 * File access contract over app, external and cache folders. It pairs sync and async variants for
 * saving and loading text and binary data, and adds deletion, listing, stream opening and path
 * helpers. Async methods return ValueTask and take a CancellationToken, and save methods return a
 * FileInfo.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace MiriTro.Interfaces
{
    public interface ISaveAndLoad
    {
        string AppFolder { get; }

        /// <summary>
        /// Unlike AppFolder and CacheFolder, the external folder is only available asynchronously.
        /// </summary>
        ValueTask<string> GetExternalAppFolder();

        string CacheFolder { get; }

        string Combine(params string[] paths);

        string GetFileName(string path);

        ValueTask<FileInfo> SaveTextAsync(string filename, string text, CancellationToken cancellationToken);

        FileInfo SaveText(string filename, string text);

        ValueTask<string> LoadTextAsync(string filename, CancellationToken cancellationToken);

        string LoadText(string filename);

        ValueTask<FileInfo> SaveBinaryAsync(string filename, byte[] data, CancellationToken cancellationToken);

        /// <summary>
        /// This overload writes from a Stream instead of a byte array.
        /// </summary>
        ValueTask<FileInfo> SaveBinaryAsync(string filename, Stream data, CancellationToken cancellationToken);

        FileInfo SaveBinary(string filename, byte[] data);

        ValueTask<byte[]> LoadBinaryAsync(string filename, CancellationToken cancellationToken);

        byte[] LoadBinary(string filename);

        void DeleteFolder(string folder, bool recursive = false);

        FileInfo[] GetFiles(string folder);

        void DeleteFile(string filename);

        Stream OpenFile(string fileName, FileMode mode, FileAccess access, FileShare share);

        string GetExtension(string fileName);
    }
}

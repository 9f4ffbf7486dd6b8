// Stand-in for the members of Xamarin.Essentials that the project calls: the NuGet build throws
// on every call off a device. Secure storage is a file in the app's data folder; pictures come
// from the camera stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Stubs.Devices;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        private static readonly object _lock = new object();

        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".securestorage.json");

        private static Dictionary<string, string> Load() => File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();

        public static Task<string> GetAsync(string key)
        {
            lock (_lock)
                return Task.FromResult(Load().TryGetValue(key, out var value) ? value : null);
        }

        public static Task SetAsync(string key, string value)
        {
            lock (_lock)
            {
                var values = Load();
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
            }
            return Task.CompletedTask;
        }
    }

    public static class MainThread
    {
        public static bool IsMainThread => !Xamarin.Forms.Device.IsInvokeRequired;
    }

    public static class DeviceInfo
    {
        public static string VersionString => Environment.OSVersion.Version.ToString();
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }

        public string FullPath { get; }

        public string FileName { get; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public static class MediaPicker
    {
        public static bool IsCaptureSupported => true;

        public static Task<FileResult> CapturePhotoAsync() => PictureAsync();

        public static Task<FileResult> PickPhotoAsync() => PictureAsync();

        private static async Task<FileResult> PictureAsync()
        {
            var file = await Camera.TakePictureAsync();
            return file == null ? null : new FileResult(file);
        }
    }
}

// Stand-in for the members of Xamarin.Essentials that the project calls: the NuGet build throws
// on every call off a device. Secure storage is a file in the app's data folder; pictures come
// from the camera stand-in.
using System;
using System.IO;
using System.Threading.Tasks;
using Stubs.Devices;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        private static readonly Stubs.KeyValueFile _file = new Stubs.KeyValueFile(".securestorage.json");

        public static Task<string> GetAsync(string key) => Task.FromResult(_file.Get(key));

        public static Task SetAsync(string key, string value)
        {
            _file.Set(key, value);
            return Task.CompletedTask;
        }
    }

    public static class MainThread
    {
        public static bool IsMainThread => !Xamarin.Forms.Device.IsInvokeRequired;
    }

    public static class DeviceInfo
    {
        /// <summary>The device's Android release, which the Android half sets at Platform.Init.</summary>
        public static string VersionString { get; internal set; }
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

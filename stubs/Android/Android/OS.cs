// Stand-in for the called members of android.os, android.util, android.provider, android.net,
// android.webkit, android.Manifest and java.io.
using System.Collections.Generic;
using System.Linq;
using Stubs;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, string> _values = new();

        public ICollection<string> KeySet() => _values.Keys;

        public string GetString(string key) => _values.TryGetValue(key, out var value) ? value : null;

        public void PutString(string key, string value) => _values[key] = value;
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        O = 26
    }

    public static class Build
    {
        public static string Manufacturer => AndroidSystem.Manufacturer;

        public static string Brand => AndroidSystem.Brand;

        public static string Model => AndroidSystem.Model;

        public static string Hardware => AndroidSystem.Hardware;

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)AndroidSystem.SdkInt;

            public static string Release => AndroidSystem.Release;
        }
    }

    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;

        /// <summary>
        /// Ignores pid and only sets AndroidSystem.Killed. On Android it sends a kill signal to
        /// that process.
        /// </summary>
        public static void KillProcess(int pid) => AndroidSystem.Killed = true;
    }
}

namespace Android.Util
{
    public class SuperNotCalledException : System.Exception
    {
        public SuperNotCalledException(string message) : base(message) { }
    }

    public static class Log
    {
        public static int Info(string tag, string message) => Write("I", tag, message);

        public static int Warn(string tag, string message) => Write("W", tag, message);

        public static int Error(string tag, string message) => Write("E", tag, message);

        private static int Write(string level, string tag, string message)
        {
            AndroidSystem.Log.Enqueue($"{level}/{tag}: {message}");
            // Always returns 0 here. Android's Log methods return the number of bytes written.
            return 0;
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// Ignores resolver and answers only for android_id, giving null for any other name.
            /// Android answers for other secure settings too.
            /// </summary>
            public static string GetString(Content.ContentResolver resolver, string name) => name == AndroidId ? AndroidSystem.AndroidId : null;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _uri;

        public Uri(string uri) => _uri = uri;

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => _uri;
    }
}

namespace Android.Webkit
{
    public class MimeTypeMap : Java.Lang.Object
    {
        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        /// <summary>
        /// Knows only the extensions listed and gives null for the rest. Android's map answers for
        /// many more types.
        /// </summary>
        public string GetMimeTypeFromExtension(string extension) => extension?.ToLowerInvariant() switch
        {
            "pdf" => "application/pdf",
            "txt" => "text/plain",
            "html" or "htm" => "text/html",
            "png" => "image/png",
            "jpg" or "jpeg" => "image/jpeg",
            "apk" => "application/vnd.android.package-archive",
            "doc" => "application/msword",
            "docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            "xls" => "application/vnd.ms-excel",
            "xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            "csv" => "text/csv",
            _ => null
        };
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) => AbsolutePath = System.IO.Path.GetFullPath(path);

        public string AbsolutePath { get; }
    }
}

namespace Android.Text.Format
{
    public static class DateFormat
    {
        public static bool Is24HourFormat(Content.Context context) => AndroidSystem.Is24HourFormat;
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        private readonly string _name;

        public Locale(string language, string country) => _name = string.IsNullOrEmpty(country) ? language : language + "_" + country;

        public static Locale Default { get; set; } = new Locale("en", "US");

        public static Locale[] GetAvailableLocales() => AndroidSystem.Locales.ConvertAll(l => new Locale(l.Split('_')[0], l.Contains('_') ? l.Split('_')[1] : "")).ToArray();

        public override string ToString() => _name;
    }
}

namespace Android.Net
{
    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1
    }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo(ConnectivityType type) => Type = type;

        public ConnectivityType Type { get; }

        /// <summary>
        /// Always true here. On Android it reports whether the network is actually connected.
        /// </summary>
        public bool IsConnected => true;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo => AndroidSystem.Network switch
        {
            "wifi" => new NetworkInfo(ConnectivityType.Wifi),
            "mobile" => new NetworkInfo(ConnectivityType.Mobile),
            _ => null
        };
    }
}

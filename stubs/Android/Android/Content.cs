// Stand-in for the called members of android.content, android.content.pm and android.content.res.
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Stubs;

namespace Android.Content
{
    [Register("android/content/Context", DoNotGenerateAcw = true)]
    public abstract class Context : Java.Lang.Object
    {
        public const string AudioService = "audio";
        public const string ClipboardService = "clipboard";
        public const string KeyguardService = "keyguard";
        public const string ConnectivityService = "connectivity";
        public const string NotificationService = "notification";

        private static readonly Dictionary<string, Java.Lang.Object> _services = new();

        protected Context()
        {
        }

        protected Context(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public string PackageName => AndroidSystem.PackageName;

        public PackageManager PackageManager { get; } = new PackageManager();

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public Res.Resources Resources { get; } = new Res.Resources();

        public Java.IO.File FilesDir => Folder(AndroidSystem.DataDir, "files");

        public Java.IO.File CacheDir => Folder(AndroidSystem.DataDir, "cache");

        public Java.IO.File GetExternalFilesDir(string type) => Folder(AndroidSystem.DataDir, "external", "files", type ?? "");

        private static Java.IO.File Folder(params string[] parts)
        {
            var path = Path.Combine(parts);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public Java.Lang.Object GetSystemService(string name)
        {
            lock (_services)
            {
                if (!_services.TryGetValue(name, out var service))
                    _services[name] = service = name switch
                    {
                        AudioService => new Media.AudioManager(),
                        ClipboardService => new ClipboardManager(),
                        KeyguardService => new KeyguardManager(),
                        ConnectivityService => new Android.Net.ConnectivityManager(),
                        NotificationService => new NotificationManager(),
                        _ => null
                    };
                return service;
            }
        }

        /// <summary>
        /// Only records the intent and starts nothing, unlike Android, which launches the activity
        /// or throws ActivityNotFoundException when none matches.
        /// </summary>
        public void StartActivity(Intent intent) => AndroidSystem.StartedActivities.Enqueue(intent);

        public Permission CheckSelfPermission(string permission) =>
            AndroidSystem.GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
    }

    [Register("android/content/ContextWrapper", DoNotGenerateAcw = true)]
    public class ContextWrapper : Context
    {
        public ContextWrapper()
        {
        }

        public ContextWrapper(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }
    }

    public class ContentResolver : Java.Lang.Object
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        ClearWhenTaskReset = 0x80000,
        NewTask = 0x10000000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action) => Action = action;

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>
        /// The context is ignored in this stub.
        /// </summary>
        public Intent(Context packageContext, Type type) => Component = type;

        public string Action { get; }

        public Type Component { get; }

        public Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public Bundle Extras { get; private set; }

        public Intent PutExtra(string name, string value)
        {
            (Extras ??= new Bundle()).PutString(name, value);
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public override string ToString() => $"{Action ?? Component?.Name} {Data} {Type}".Trim();
    }

    public class ClipData : Java.Lang.Object
    {
        private ClipData(string label, string text)
        {
            Label = label;
            Text = text;
        }

        public string Label { get; }

        public string Text { get; }

        public static ClipData NewPlainText(string label, string text) => new ClipData(label, text);
    }

    public class ClipboardManager : Java.Lang.Object
    {
        public ClipData PrimaryClip
        {
            // The label is lost here: reading the clip back gives an empty label, unlike Android,
            // which keeps it.
            get => AndroidSystem.Clipboard == null ? null : ClipData.NewPlainText("", AndroidSystem.Clipboard);
            set => AndroidSystem.Clipboard = value?.Text;
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }

    public enum LaunchMode
    {
        SingleTask = 2
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        public string GetInstallerPackageName(string packageName) => AndroidSystem.InstallerPackageName;

        /// <summary>
        /// Any package name gives a result here, unlike Android, which throws NameNotFoundException
        /// for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => new PackageInfo { VersionName = AndroidSystem.VersionName };
    }
}

namespace Android.Content.Res
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density => AndroidSystem.Density;
    }

    public class Resources : Java.Lang.Object
    {
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        /// <summary>Only the system's navigation bar height is known here.</summary>
        public int GetIdentifier(string name, string defType, string defPackage) =>
            name == "navigation_bar_height" && defType == "dimen" && defPackage == "android" ? 0x01050001 : 0;

        /// <summary>
        /// Always 48 dp times the density in this stub, whereas Android reads the device's own
        /// dimension.
        /// </summary>
        public int GetDimensionPixelSize(int id) =>
            id == 0x01050001 ? (int)(48 * AndroidSystem.Density) : throw new NotFoundException($"Resource ID #0x{id:x}");

        public class NotFoundException : Java.Lang.Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}

// The Android system as the host sets it up and reads it back: the device profile, the app's
// package and data folders, the granted permissions, and what the app asks the system to do
// (started activities, toasts, sounds, log lines, clipboard, notifications), recorded for the host
// to show.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;

namespace Stubs
{
    public static class AndroidSystem
    {
        public static string Manufacturer { get; set; } = "Google";
        public static string Brand { get; set; } = "google";
        public static int SdkInt { get; set; } = 33;
        public static string AndroidId { get; set; } = "0123456789abcdef";
        public static string Model { get; set; } = "Pixel 6";
        public static string Hardware { get; set; } = "oriole";
        public static string Release { get; set; } = "13";
        public static bool Is24HourFormat { get; set; } = true;
        public static float Density { get; set; } = 3;
        public static List<string> Locales { get; } = new() { "en_US", "de_DE", "fr_FR", "es_ES" };

        /// <summary>The active network: "wifi", "mobile" or "none".</summary>
        public static string Network { get; set; } = "wifi";

        public static string PackageName { get; set; } = "";
        public static string VersionName { get; set; } = "";
        public static string InstallerPackageName { get; set; }
        public static bool PlayServicesAvailable { get; set; } = true;
        public static string FirebaseToken { get; set; } = "fcm-token-0123456789";

        /// <summary>The app's private data folder (Context.FilesDir).</summary>
        public static string DataDir { get; set; } = Path.GetTempPath();

        /// <summary>The app's resource folder (res/) and the ids aapt gave its resources.</summary>
        public static string ResourceDir { get; set; }
        public static Func<int, string> ResourceName { get; set; } = id => null;
        public static Func<string, int> ResourceId { get; set; } = name => 0;

        public static HashSet<string> GrantedPermissions { get; } = new();
        public static HashSet<string> FileProviderAuthorities { get; } = new();

        public static ConcurrentQueue<string> Toasts { get; } = new();
        public static ConcurrentQueue<string> Sounds { get; } = new();
        public static ConcurrentQueue<string> Log { get; } = new();
        public static ConcurrentQueue<Android.Content.Intent> StartedActivities { get; } = new();
        public static string Clipboard { get; set; }
        public static ConcurrentQueue<string> Announcements { get; } = new();
        /// <summary>The notifications posted to the tray and not yet tapped, each with the intent a tap starts.</summary>
        public static ConcurrentQueue<(string Title, string Text, Android.Content.Intent Intent)> Notifications { get; } = new();

        /// <summary>Set when the app asks for its process to be killed; the host ends then.</summary>
        public static bool Killed { get; set; }
    }
}

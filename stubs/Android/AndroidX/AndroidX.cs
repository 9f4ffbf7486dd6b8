// Stand-in for the called members of AndroidX: the AppCompat activity and toolbar, and the
// FileProvider that hands out content URIs for the authorities the manifest declares.
using System;
using Android.Content;
using Android.Views;
using Stubs;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
    }

    public static class AppCompatDelegate
    {
        public const int ModeNightNo = 1;

        public static int DefaultNightMode { get; set; } = -1;
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }

        public View.IOnClickListener NavigationOnClickListener { get; private set; }

        public void SetNavigationOnClickListener(View.IOnClickListener listener) => NavigationOnClickListener = listener;
    }
}

namespace AndroidX.Core.Content
{
    public class FileProvider : Java.Lang.Object
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            if (!AndroidSystem.FileProviderAuthorities.Contains(authority))
                throw new ArgumentException($"Couldn't find meta-data for provider with authority {authority}");
            return new Android.Net.Uri($"content://{authority}{file.AbsolutePath}");
        }
    }
}

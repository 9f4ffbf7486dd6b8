// The Android halves of package stand-ins: Xamarin.Essentials' Platform, the FFImageLoading and
// Rg.Plugins.Popup start-up calls, and MSAL's Android-only AuthenticationContinuationHelper (no
// interactive sign-in runs here).
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity;
            DeviceInfo.VersionString = Build.VERSION.Release;
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static bool Initialized { get; private set; }

        public static void Init(bool? enableFastRenderer)
        {
            Initialized = true;
        }

        public static void InitImageViewHandler()
        {
        }
    }
}

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static Context Context { get; private set; }

        public static void Init(Context context) => Context = context;
    }
}

namespace Microsoft.Identity.Client
{
    public static class AuthenticationContinuationHelper
    {
        /// <summary>No interactive sign-in runs here, so no activity result is waited for.</summary>
        public static void SetAuthenticationContinuationEventArgs(int requestCode, Result resultCode, Intent data)
        {
        }
    }
}

// The Android halves of package stand-ins: Xamarin.Essentials' Platform, the FFImageLoading and
// Rg.Plugins.Popup start-up calls, and MSAL's Android-only part: the sign-in page as an activity
// started for a result, whose result AuthenticationContinuationHelper hands back.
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
        /// <summary>Opens the sign-in page as MSAL's embedded web view does on Android: an activity the parent starts for a result.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void UseActivities() => EmbeddedWebView.Open = (parent, page, requestCode) =>
            ((Activity)parent).StartActivityForResult(new Intent((Context)parent, typeof(AuthenticationActivity)).SetData(Android.Net.Uri.Parse(page)), requestCode);

        /// <summary>Hands the sign-in page's result (the user name and password typed there) to the call that waits for it.</summary>
        public static void SetAuthenticationContinuationEventArgs(int requestCode, Result resultCode, Intent data) =>
            EmbeddedWebView.Complete(requestCode, resultCode == Result.Ok ? (data?.Extras?.GetString("username"), data?.Extras?.GetString("password")) : null);
    }

    /// <summary>The activity that shows the sign-in page.</summary>
    public class AuthenticationActivity : Activity
    {
    }
}

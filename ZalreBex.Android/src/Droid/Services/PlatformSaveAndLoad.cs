/*
 * Supplies Android folder paths to SaveAndLoadBase and asks for storage permissions before the
 * external folder is handed out. Init must store the MainActivity first. The activity must also
 * forward permission results to OnRequestPermissionsResult, which completes the task that
 * RequestPermission awaits.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using MiriTro.Interfaces;
using ZalreBex.Shared.Services;

[assembly: Xamarin.Forms.Dependency(typeof(ZalreBex.Droid.Services.PlatformSaveAndLoad))]

namespace ZalreBex.Droid.Services
{
    public class PlatformSaveAndLoad : SaveAndLoadBase
    {
        private static MainActivity _mainActivity;
        /// <summary>
        /// Replaced for each new request, so only the most recent request's wait is completed by a
        /// result.
        /// </summary>
        private static TaskCompletionSource<object> _downloadPermissionRequestLock;
        /// <summary>
        /// Tags the permission request so that OnRequestPermissionsResult can ignore results
        /// belonging to other requests.
        /// </summary>
        private const int REQUEST_CODE = 98760;

        internal static void Init(MainActivity mainActivity)
        {
            _mainActivity = mainActivity;
        }

        /// <summary>
        /// Waits for the permission prompt to finish before resolving the path; SaveAndLoadBase
        /// caches the returned path.
        /// </summary>
        protected override async ValueTask<string> ResolveExternalAppFolder() 
        {
            await RequestPermission();
            return _mainActivity.GetExternalFilesDir(null).AbsolutePath;
        }

        protected override string ResolveAppFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        protected override string ResolveCacheFolder()
        {
            return _mainActivity.CacheDir.AbsolutePath;
        }

        internal static void OnRequestPermissionsResult(Context context, int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Results with other request codes are ignored. The grant results are not inspected,
            // so the waiting task completes whether or not the user granted.
            if (requestCode != REQUEST_CODE)
                return;

            _downloadPermissionRequestLock.SetResult(null);
        }

        private async Task RequestPermission()
        {
            // Below M, permissions are granted at install time and no prompt is needed.
            if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.M)
                return;    //At runtime permissions are not required

            // The prompt is skipped only when both write and read storage are already granted.
            if (ck(Android.Manifest.Permission.WriteExternalStorage) && ck(Android.Manifest.Permission.ReadExternalStorage))
                return;

            _downloadPermissionRequestLock = new TaskCompletionSource<object>();

            MainActivity.Instance.RequestPermissions(new[] { Android.Manifest.Permission.WriteExternalStorage, Android.Manifest.Permission.ReadExternalStorage }, REQUEST_CODE);
            await _downloadPermissionRequestLock.Task;
        }

        internal static bool ck(string permission)
        {
            return MainActivity.Instance.CheckSelfPermission(permission) == Permission.Granted;
        }
    }
}

/*
 * Reports device and app version facts and installs downloaded APK updates. CanPerformUpdate
 * allows a self-update only when a server session is active and the app was not installed by a
 * store, judged from the installer package name. InstallUpdate hands an APK file path to the
 * system installer through a view intent, using a FileProvider content URI from M on.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using AndroidX.Core.Content;
using MiriTro.Interfaces;
using MiriTro.Managers;
using Xamarin.Forms;
using Exception = System.Exception;

[assembly: Xamarin.Forms.Dependency(typeof(ZalreBex.Droid.Services.VersionInfoService))]

namespace ZalreBex.Droid.Services
{
    public class VersionInfoService : IVersionInfoService
    {
        /// <summary>
        /// Read from the secure settings on every access; nothing is cached.
        /// </summary>
        public string DeviceId => Android.Provider.Settings.Secure.GetString(Forms.Context.ContentResolver, Settings.Secure.AndroidId);

        bool WasInstalledFromStore()
        {
            bool result = false;
            try
            {
                var context = Forms.Context;
                LogManager.Info($"[WasInstalledFromStore] - Context.PackageName:" + context.PackageName, true);

                var installerPackageName = context.PackageManager?.GetInstallerPackageName(context.PackageName);
                LogManager.Info($"[WasInstalledFromStore] - PackageManager.GetInstallerPackageName:" + installerPackageName, true);

                // A null installer name leaves the result false.
                if (installerPackageName != null)
                    switch (installerPackageName.ToLower().Trim())
                    {
                        // The system package installer and an empty name count as not installed
                        // from a store. Any other installer name, the Play Store's included,
                        // counts as a store install.
                        case "com.google.android.packageinstaller":
                        case "":
                            break;

                        case "com.android.vending":
                        default:
                            result = true;
                            break;
                    }


            }
            catch (Exception ex)
            {
                // Errors are logged and the result stays false, so an exception here permits
                // updating.
                LogManager.Error(ex, nameof(WasInstalledFromStore), true);
            }

            LogManager.Info($"[WasInstalledFromStore] - Result:{result}", true);

            return result;
        }

        public bool CanPerformUpdate()
        {
            // Can't update if not logged in to a server
            if (SessionManager.Instance.ActiveServer == null)
                return false;

            // Play Store versions cannot self-update
            if (WasInstalledFromStore())
                return false;

            return true;
        }

        /// <summary>
        /// packageName is used as the path of the APK file to install.
        /// </summary>
        public void InstallUpdate(string packageName)
        {
            var context = Forms.Context;
            Intent openApkIntent = new Intent(Intent.ActionView);

            Android.Net.Uri uri;
            Java.IO.File file = new Java.IO.File(packageName);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                uri = FileProvider.GetUriForFile(context, context.PackageName + ".fileprovider", file);
            else
                uri = Android.Net.Uri.FromFile(file);

            openApkIntent.SetDataAndType(uri, "application/vnd.android.package-archive");
            openApkIntent.AddFlags(ActivityFlags.NewTask);
            // The content URI used from M on needs a read grant for the installer to open the
            // file.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                openApkIntent.AddFlags(ActivityFlags.GrantReadUriPermission);

            try
            {
                context.StartActivity(openApkIntent);
            }
            catch (Exception ex)
            {
                // A failure to start the installer is reported to the user in a short toast
                // carrying the exception message.
                Android.Widget.Toast.MakeText(context, "Failed to update app (" + ex.Message + ")", Android.Widget.ToastLength.Short).Show();
            }
        }

        public string Version
        {
            get
            {
                var context = Forms.Context;
                // Flags 0 requests only the basic package info, which includes the version name.
                return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
            }
        }

        public Task Init()
        {
            // No setup is needed on Android, so an already-completed task is returned.
            return Task.FromResult(true);
        }
    }
}

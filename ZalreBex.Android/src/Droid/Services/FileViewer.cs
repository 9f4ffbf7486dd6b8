/*
 * Opens a local file in another app by sending a view intent whose MIME type comes from the file
 * extension. Init must store the MainActivity before Open is called, since the toasts, the
 * FileProvider lookup and StartActivity all use that static activity. When no MIME type is known,
 * or no activity accepts the intent, a short toast is shown instead of an exception.
 */
using Android.Content;
using Android.OS;
using Android.Webkit;
using MiriTro.Interfaces;
using MiriTro.Managers;
using Java.IO;
using System;
using System.IO;
using AndroidX.Core.Content;
using Debug = System.Diagnostics.Debug;
using Exception = System.Exception;

[assembly: Xamarin.Forms.Dependency(typeof(ZalreBex.Droid.Services.FileViewer))]

namespace ZalreBex.Droid.Services
{
    class FileViewer : IFileViewer
    {
        private static MainActivity _mainActivity;

        public static void Init(MainActivity mainActivity)
        {
            _mainActivity = mainActivity;
        }

        private string GetMimeType(string filePath)
        {
            // Example: "report.pdf" gives "pdf" for the lookup; a path with no extension gives an
            // empty string and so null.
            var extension = System.IO.Path.GetExtension(filePath)?.TrimStart('.');

            if (string.IsNullOrWhiteSpace(extension) == false)
                return MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension);
            return null;
        }

        public void Open(string title, string filePath)
        {
            var intent = new Intent(Intent.ActionView);
            string mime = GetMimeType(filePath);
            if (string.IsNullOrWhiteSpace(mime))
            {
                Android.Widget.Toast.MakeText(_mainActivity, $"No application available for file type '{Path.GetExtension(filePath)}'", Android.Widget.ToastLength.Short).Show();
                return;
            }
            intent.SetDataAndType(GetUri(new Java.IO.File(filePath)), GetMimeType(filePath));
            intent.SetFlags(ActivityFlags.ClearWhenTaskReset | ActivityFlags.NewTask);

            // From M on, the data is a content URI, so the receiving app needs a read grant to
            // open it.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            try
            {
                _mainActivity.StartActivity(intent);
            }
            catch (Exception)
            {
                Android.Widget.Toast.MakeText(_mainActivity, $"No application available for mime type '{mime}'", Android.Widget.ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Below M a plain file URI is returned. From M on, a FileProvider content URI is built
        /// with authority package name plus ".fileprovider", which needs a matching provider
        /// declaration in the app.
        /// </summary>
        private static Android.Net.Uri GetUri(Java.IO.File file)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
                return Android.Net.Uri.FromFile(file);

            return FileProvider.GetUriForFile(_mainActivity, _mainActivity.PackageName + ".fileprovider", file);
        }
    }
}

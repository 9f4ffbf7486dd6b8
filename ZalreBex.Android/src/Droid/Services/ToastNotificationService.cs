/*
 * Shows a toast, first cancelling the one shown before so that toasts replace each other. Timeouts
 * above 2000 ms map to the long duration and all others to the short.
 */
using Android.App;
using Android.Widget;
using MiriTro.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(ZalreBex.Droid.Services.ToastNotificationService))]

namespace ZalreBex.Droid.Services
{
    class ToastNotificationService : IToastNotification
    {
        private Toast _lastToast;

        public void Show(string text, int timeout)
        {
            try
            {
                if (_lastToast != null)
                    _lastToast.Cancel();
            }
            catch
            { }

            _lastToast = Toast.MakeText(Application.Context, text, timeout > 2000 ? ToastLength.Long : ToastLength.Short);
            _lastToast.Show();
        }
    }
}

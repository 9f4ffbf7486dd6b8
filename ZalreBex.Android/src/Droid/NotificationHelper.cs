using Android.App;
using Android.Content;
using Android.OS;

namespace ZalreBex.Droid
{
    /// <summary>
    /// The notification channel that push notifications are shown in; Android 8 and later show
    /// none without one.
    /// </summary>
    public static class NotificationHelper
    {
        public const string CHANNEL_ID = "lanverix_notifications";

        public static void Init(Activity activity)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
                return;

            var channel = new NotificationChannel(CHANNEL_ID, "Notifications", NotificationImportance.Default)
            {
                Description = "LanveRix notifications"
            };
            var notificationManager = (NotificationManager)activity.GetSystemService(Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }
    }
}

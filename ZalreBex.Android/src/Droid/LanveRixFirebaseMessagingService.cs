/*
 * Connects Firebase Cloud Messaging to the app's PushNotificationManager. Init checks for Google
 * Play services, fetches the FCM token and hands it to the manager, disabling push when the
 * services are missing or the fetch throws; OnNewToken then keeps the manager's token current.
 * Each incoming message is wrapped in a LanveRixNotification and passed on with a flag saying
 * whether the app is backgrounded or behind the lock screen. CreateIntent and
 * CreateLanveRixNotificationData form a round trip: the first stores "lanverix_" entries as intent
 * extras, the second reads the extras back into notification data.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Firebase.Messaging;
using System;
using System.Linq;
using MiriTro.Managers;
using WebLog = MiriTro.Managers.LogManager;

namespace ZalreBex.Droid
{
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class LanveRixFirebaseMessagingService : FirebaseMessagingService
    {
        // MainActivity calls this without awaiting it, so startup continues while the token is
        // fetched.
        public static async void Init(Context packageContext)
        {
            try
            {
                if (global::Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(packageContext) == global::Android.Gms.Common.ConnectionResult.Success)
                {
                    var task = await global::Firebase.Messaging.FirebaseMessaging.Instance.GetToken();
                    // The awaited result is turned into text with ToString; an empty or whitespace
                    // result leaves the manager's token unchanged.
                    string token = task.ToString();
                    if ((!string.IsNullOrWhiteSpace(token)))
                    {
                        PushNotificationManager.Instance.SetFCMToken(token);
                    }
                }
                else
                {
                    PushNotificationManager.Instance.Disable();
                }
            }
            catch (Exception)
            {
                PushNotificationManager.Instance.Disable();
            }

            // Reached on every path, so the warning is logged whenever the manager reports push as
            // disabled, whether it was disabled just now or earlier.
            if (!PushNotificationManager.Instance.Enabled)
            {
                WebLog.Warning("Push notification disabled");
            }

            return;
        }

        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);

            PushNotificationManager.Instance.SetFCMToken(token);
        }

        public override async void OnMessageReceived(RemoteMessage remoteMessage)
        {
            base.OnMessageReceived(remoteMessage);

            try
            {
                // A message with no data map is dropped and never reaches the manager.
                if (remoteMessage?.Data == null)
                {
                    return;
                }

                var inBackground = IsInBackground();
                
                // Title and Body are null when the message has no notification payload; the data
                // map is passed as it is.
                var notification = new LanveRixNotification
                (
                    remoteMessage.GetNotification()?.Title,
                    remoteMessage.GetNotification()?.Body,                    
                    remoteMessage?.Data
                );

                await PushNotificationManager.Instance.NotificationReceivedAsync(notification, inBackground);
            }
            catch (Exception ex)
            {
                // An exception is logged and goes no further than this method.
                WebLog.Error(ex, "Error processing push notification 'OnMessage'");
            }
        }     

        // Returns true when the process is not at foreground importance, or when it is in the
        // foreground but the keyguard is locked; for example, the app on screen behind the lock
        // screen counts as background.
        private bool IsInBackground()
        {
            var importance = new global::Android.App.ActivityManager.RunningAppProcessInfo();
            Android.App.ActivityManager.GetMyMemoryState(importance);

            if (importance.Importance != Android.App.Importance.Foreground)
            {
                return true;
            }

            var manager = GetSystemService(Android.Content.Context.KeyguardService) as KeyguardManager;
            return manager.IsKeyguardLocked;
        }       
    

        // Only keys prefixed "lanverix_" are copied into extras. With a null or empty map, the
        // intent just opens MainActivity.
        public static Intent CreateIntent(Context context, System.Collections.Generic.IReadOnlyDictionary<string, string> values)
        {
            var intent = new Intent(context, typeof(MainActivity));
            if (values != null && values.Any())
            {
                foreach (var key in values)
                {
                    if (key.Key.StartsWith("lanverix_"))
                    {
                    	intent.PutExtra(key.Key, key.Value);
                    }
                }
            }
            return intent;
        }

        // Every extra is read as a string, not only the "lanverix_" ones; a null intent or null
        // extras passes null to Create.
        public static LanveRixNotificationData CreateLanveRixNotificationData(Intent intent)
        {
            return LanveRixNotificationData.Create(
                intent?.Extras?
                    .KeySet()?
                    .ToDictionary(k => k, k => intent?.Extras?.GetString(k)));
        }        
    }
}

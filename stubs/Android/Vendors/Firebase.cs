// Stand-in for Firebase Cloud Messaging and Google Play Services: the device's messaging token,
// and the push messages the host delivers (FirebaseMessagingService.Deliver): a message with a
// notification that arrives while the app is not in the foreground goes to the notification tray,
// any other to the app's messaging service.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Android.Content;
using Stubs;

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Android.App.Service
    {
        /// <summary>Delivers a push message as Firebase does, to the tray or to the app's messaging service of the given class.</summary>
        public static void Deliver(Type service, IDictionary<string, string> data, string title, string body)
        {
            if ((title != null || body != null) && Android.App.ActivityManager.ProcessImportance != Android.App.Importance.Foreground)
            {
                var intent = new Intent("android.intent.action.MAIN");
                foreach (var (key, value) in data)
                    intent.PutExtra(key, value);
                AndroidSystem.Notifications.Enqueue((title, body, intent));
                return;
            }
            ((FirebaseMessagingService)Activator.CreateInstance(service)).OnMessageReceived(new RemoteMessage(data, title, body));
        }

        public virtual void OnNewToken(string token)
        {
        }

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }

    public class FirebaseMessaging : Java.Lang.Object
    {
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        public Android.Gms.Tasks.Task GetToken() => new Android.Gms.Tasks.Task(System.Threading.Tasks.Task.FromResult<Java.Lang.Object>(new Java.Lang.String(AndroidSystem.FirebaseToken)));
    }

    public class RemoteMessage : Java.Lang.Object
    {
        private readonly Notification _notification;

        public RemoteMessage(IDictionary<string, string> data, string title, string body)
        {
            Data = data;
            if (title != null || body != null)
                _notification = new Notification(title, body);
        }

        public IDictionary<string, string> Data { get; }

        public Notification GetNotification() => _notification;

        public class Notification : Java.Lang.Object
        {
            internal Notification(string title, string body)
            {
                Title = title;
                Body = body;
            }

            public string Title { get; }

            public string Body { get; }
        }
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context) => AndroidSystem.PlayServicesAvailable ? ConnectionResult.Success : ConnectionResult.ServiceMissing;
    }
}

namespace Android.Gms.Tasks
{
    public class Task : Java.Lang.Object
    {
        private readonly System.Threading.Tasks.Task<Java.Lang.Object> _task;

        internal Task(System.Threading.Tasks.Task<Java.Lang.Object> task) => _task = task;

        public TaskAwaiter<Java.Lang.Object> GetAwaiter() => _task.GetAwaiter();
    }
}

// Stand-in for the called members of android.app (Mono.Android): the application and activity
// that the host creates and drives through their lifecycle, and the system services they ask for.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;

        public string[] Actions { get; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public enum Importance
    {
        Foreground = 100,
        Cached = 400
    }

    [Register("android/app/Application", DoNotGenerateAcw = true)]
    public class Application : ContextWrapper
    {
        private readonly List<IActivityLifecycleCallbacks> _callbacks = new();

        public Application()
        {
        }

        public Application(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        /// <summary>The application's context, set when the host creates the application.</summary>
        public static Context Context { get; internal set; }

        internal IReadOnlyList<IActivityLifecycleCallbacks> LifecycleCallbacks => _callbacks;

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => _callbacks.Add(callback);

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => _callbacks.Remove(callback);

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    [Register("android/app/Activity", DoNotGenerateAcw = true)]
    public class Activity : ContextWrapper
    {
        public Application Application { get; internal set; }

        public Window Window { get; } = new Window();

        public Intent Intent { get; set; }

        public bool IsFinishing { get; private set; }

        /// <summary>The permission requests the host has not answered yet.</summary>
        public static event Action<Activity, string[], int> PermissionsRequested;

        public void RunOnUiThread(Action action) => Xamarin.Forms.Device.BeginInvokeOnMainThread(action);

        public void RequestPermissions(string[] permissions, int requestCode) => PermissionsRequested?.Invoke(this, permissions, requestCode);

        /// <summary>The activities started for a result that have not finished yet.</summary>
        public static event Action<Activity, Intent, int> ActivityForResultStarted;

        public void StartActivityForResult(Intent intent, int requestCode) => ActivityForResultStarted?.Invoke(this, intent, requestCode);

        public void Finish() => IsFinishing = true;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        private bool _resumeCalled;

        protected virtual void OnResume() => _resumeCalled = true;

        protected virtual void OnPause()
        {
        }

        public virtual void OnBackPressed() => Finish();

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => false;

        public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e) => false;

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        /// <summary>The host's entry into the protected lifecycle methods, as Android calls them.</summary>
        public static class Lifecycle
        {
            public static void Create(Activity activity, Bundle state) => activity.OnCreate(state);
            public static void Start(Activity activity) => activity.OnStart();
            /// <summary>As Android does, an OnResume that returns before it has called the base class's fails.</summary>
            public static void Resume(Activity activity)
            {
                activity._resumeCalled = false;
                activity.OnResume();
                if (!activity._resumeCalled)
                    throw new Android.Util.SuperNotCalledException($"Activity {activity.GetType().Name} did not call through to super.onResume()");
            }
            public static void Pause(Activity activity) => activity.OnPause();
            public static void NewIntent(Activity activity, Intent intent) => activity.OnNewIntent(intent);
            public static void ActivityResult(Activity activity, int requestCode, Result resultCode, Intent data) => activity.OnActivityResult(requestCode, resultCode, data);
        }
    }

    [Register("android/app/Service", DoNotGenerateAcw = true)]
    public class Service : ContextWrapper
    {
    }

    public class ActivityManager : Java.Lang.Object
    {
        /// <summary>How important the app's process is; the host sets it as the app comes and goes.</summary>
        public static Importance ProcessImportance { get; set; } = Importance.Foreground;

        public static void GetMyMemoryState(RunningAppProcessInfo outState) => outState.Importance = ProcessImportance;

        public class RunningAppProcessInfo : Java.Lang.Object
        {
            public Importance Importance { get; set; }
        }
    }

    public class KeyguardManager : Java.Lang.Object
    {
        public bool IsKeyguardLocked { get; set; }
    }
}

namespace Android.App
{
    public enum NotificationImportance
    {
        Default = 3
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
        }

        public string Description { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }
    }
}

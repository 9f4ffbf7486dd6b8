/*
 * Registers the application as its own activity lifecycle listener so the Alien and Zebra managers
 * pause and resume along with the app's activities; the other callbacks are left empty.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using MiriTro.Alien;
using MiriTro.Zebra;

namespace ZalreBex.Droid
{
    [Application(Debuggable = false)]
    public class MainApplication : Application, Application.IActivityLifecycleCallbacks
    {
        public MainApplication(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();

            // Registered in OnCreate, so the callbacks cover every activity created after the
            // application starts.
            RegisterActivityLifecycleCallbacks(this);
        }

        public override void OnTerminate()
        {
            base.OnTerminate();

            UnregisterActivityLifecycleCallbacks(this);
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
        }

        public void OnActivityDestroyed(Activity activity)
        {
        }

        /// <summary>
        /// Each manager is skipped when its Instance is null, so pausing works even if the scanner
        /// was never set up.
        /// </summary>
        public void OnActivityPaused(Activity activity)
        {
            AlienManager.Instance?.OnPause();
            ZebraManager.Instance?.OnPause();
        }

        public void OnActivityResumed(Activity activity)
        {
            AlienManager.Instance?.OnResume();
            ZebraManager.Instance?.OnResume();
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
        }

        public void OnActivityStopped(Activity activity)
        {
        }
    }
}

/*
 * Hosts the Xamarin.Forms app in a portrait, single-task activity. OnCreate sets up image loading,
 * Forms, plugins and push, then loads MiriTro.App with any notification data from the launch
 * intent; if a step throws, it shows an EmptyApp with the error and then kills the process. The
 * static MainApplication and Instance properties expose the application and this activity once
 * startup succeeds. Back presses go to the top page first, resume triggers app-link handling, and
 * permission, activity-result and key events are passed on to Essentials, MSAL and the Alien and
 * Zebra managers.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using FFImageLoading.Forms.Platform;
using System;
using MiriTro.Alien;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.Managers.Web;
using MiriTro.Utilities;
using MiriTro.Zebra;
using MiriTro.CustomRenderers;
using ZalreBex.Droid.Services;
using static AndroidX.AppCompat.App.AppCompatDelegate;
using Android.Content.PM;
using Xamarin.Forms.Platform.Android;
using System.Net;
using Net = System.Net;
using XF = Xamarin.Forms;

namespace ZalreBex.Droid
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = global::Android.Content.PM.LaunchMode.SingleTask)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        public static Android.App.Application MainApplication { get; private set; }
        public static MainActivity Instance { get; private set; }

        protected override void OnCreate(Bundle bundle)
        {          
            CachedImageRenderer.Init(true);
            CachedImageRenderer.InitImageViewHandler();
            // The image loader is given HttpManager's HttpClient, so image downloads go through
            // that client.
            FFImageLoading.ImageService.Instance.Initialize(new FFImageLoading.Config.Configuration()
            {
                HttpClient = HttpManager.HttpClient
            });

            // Don't allow night mode as it can impact on device behaviour
            DefaultNightMode = ModeNightNo;

            // DefaultNightMode is set before this call.
            base.OnCreate(bundle);

            ToolbarResource = Resource.Layout.Toolbar;

            try
            {
                //Disable experimental accessibility because it causes the app to crash in Xamarin 3.8 when accssing UI Nodes due to NegativeArraySizeException while converting bundle to a list
                //Device is a Pixel 6 on Android 12
                XF.Forms.SetFlags("Disable_Accessibility_Experimental");
                // Forms.SetFlags has to come before Forms.Init for the flag to apply.
                Xamarin.Essentials.Platform.Init(this, bundle);
                XF.Forms.Init(this, bundle);

                Rg.Plugins.Popup.Popup.Init(this);

                FileViewer.Init(this);
                PlatformSaveAndLoad.Init(this);

                // Assigned only after the earlier steps succeed; if one throws, both properties
                // keep their previous values.
                MainApplication = this.Application;
                Instance = this;

                // The callback accepts a server certificate only when no SSL policy errors were
                // reported.
                System.Net.ServicePointManager.ServerCertificateValidationCallback +=
                    (sender, cert, chain, sslPolicyErrors) => { return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None; };

                MiriTro.CustomRenderers.Common.Init();

                NotificationHelper.Init(this);
                // This call is not awaited, so the token fetch can still be running when the app
                // loads.
                LanveRixFirebaseMessagingService.Init(this);

                // Registered before LoadApplication is called.
                XF.DependencyService.RegisterSingleton<IAppInitializer>(new PlatformAppInitializer(this));
                this.Window.SetNavigationBarColor(ThemeManager.Current.LanveRixBlue.ToAndroid());

                // When the app is launched from a notification, its "lanverix_" extras are handed
                // to the app at startup.
                LoadApplication(new MiriTro.App(LanveRixFirebaseMessagingService.CreateLanveRixNotificationData(this.Intent)));
            }
            catch (Exception ex)
            {
                // If the fallback itself throws, the exception is swallowed and the activity is
                // left as it is.
                try
                {
                    LogManager.Error(ex, "Error Loading App");
                    var emptyApp = new MiriTro.EmptyApp();
                    LoadApplication(emptyApp);

                    // The process is killed only after the user dismisses the alert, so the error
                    // text is seen before the app exits.
                    Helpers.SafeBeginInvokeOnMainThread(async () =>
                    {
                        await emptyApp.MainPage.DisplayAlert("Error Loading App", ex.Message, "OK");
                        Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                    }, null);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The activity only goes back when the top page had nothing of its own to close.
        /// </summary>
        public override async void OnBackPressed()
        {
            if (await NavigateBackAsync() == NavigateBackResult.None)
            {
                base.OnBackPressed();
            }
        }

        private async System.Threading.Tasks.Task<NavigateBackResult> NavigateBackAsync()
        {
            // retVal stays None unless the lambda sets it, and in that case OnBackPressed falls
            // through to the base behaviour.
            NavigateBackResult retVal = NavigateBackResult.None;
            var topForm = NavigationHelper.GetTopPage<IMiriTroPage>();

            await Helpers.InvokeUIAction(null,
                async () =>
                {
                    retVal = await topForm.PerformBackButtonPress(true);
                }, MiriTro.Enumerations.ProgressTypes.Show); //if we are displaying any message to the user, technically that would also cause a problem so just block

            return retVal;
        }

        /// <summary>
        /// App links are only processed once the App has started. The shell is refreshed only when
        /// no link was handled. base.OnResume runs first, before anything is awaited, as Android requires.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();

            try
            {
                // Links that arrive before the App has started are not processed here.
                if (XF.Application.Current is MiriTro.App app && app.Started)
                {
                    if (!await AppLinkManager.ProcessAppLink())
                    {
                        FormManager.Instance.CurrentForm?.RefreshShell();
                    }
                };
            }
            catch (Exception ex)
            {
                LogManager.Error(ex, "Failed: OnResume");
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
            try
            {
                // Requests permissions result to the Essentials plugin
                Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                // The result goes to Essentials first and then to PlatformSaveAndLoad, before the
                // base handler runs.
                PlatformSaveAndLoad.OnRequestPermissionsResult(this, requestCode, permissions, grantResults);

                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
            catch (Exception ex)
            {
                LogManager.Error(ex, "Failed: OnRequestPermissionsResult");
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            try
            {
                // Passes the result to MSAL so it can resume an interactive sign-in; any failure
                // here is ignored.
                Microsoft.Identity.Client.AuthenticationContinuationHelper.SetAuthenticationContinuationEventArgs(requestCode, resultCode, data);
            }
            catch
            {
            }
        }

        public override bool OnKeyDown([GeneratedEnum] global::Android.Views.Keycode keyCode, global::Android.Views.KeyEvent e)
        {
            // Each manager that exists sees the key, but the base result is always returned, so
            // forwarding never consumes the event.
            AlienManager.Instance?.OnKeyDown(keyCode, e);
            ZebraManager.Instance?.OnKeyDown(keyCode, e);
            return base.OnKeyDown(keyCode, e);
        }

        public override bool OnKeyUp([GeneratedEnum] global::Android.Views.Keycode keyCode, global::Android.Views.KeyEvent e)
        {
            AlienManager.Instance?.OnKeyUp(keyCode, e);
            ZebraManager.Instance?.OnKeyUp(keyCode, e);
            return base.OnKeyUp(keyCode, e);
        }

        protected override async void OnNewIntent(Intent intent)
        {
            // Because the activity is single-task, a notification tap while it is running arrives
            // here, and its extras go straight to the manager.
            base.OnNewIntent(intent);
            
            await PushNotificationManager.Instance.InvokeNotificationAsync(LanveRixFirebaseMessagingService.CreateLanveRixNotificationData(intent));
        }
    }
}

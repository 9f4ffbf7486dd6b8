// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: loads the application,
// passes the activity's lifecycle on to it, and takes the alerts, action sheets and prompts that
// its pages send, for the host to show and answer.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        private Xamarin.Forms.Application _application;
        private bool _started;
        private bool _paused;

        public static int ToolbarResource { get; set; }

        /// <summary>The dialogs the app's pages have open, oldest first.</summary>
        public static List<object> Dialogs { get; } = new();

        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            Xamarin.Forms.Application.Current = application;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (_, arguments) => Open(arguments, arguments.Result.Task));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (_, arguments) => Open(arguments, arguments.Result.Task));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (_, arguments) => Open(arguments, arguments.Result.Task));
            if (_started)
                application.SendStart();
            CheckForAppLink(Intent);
        }

        /// <summary>A link the activity was opened with goes to the application.</summary>
        private void CheckForAppLink(global::Android.Content.Intent intent)
        {
            if (intent?.Action == global::Android.Content.Intent.ActionView && intent.Data != null)
                _application?.SendOnAppLinkRequestReceived(new Uri(intent.Data.ToString()));
        }

        protected override void OnNewIntent(global::Android.Content.Intent intent)
        {
            base.OnNewIntent(intent);
            CheckForAppLink(intent);
        }

        private static void Open(object dialog, System.Threading.Tasks.Task answered)
        {
            lock (Dialogs)
                Dialogs.Add(dialog);
            answered.ContinueWith(_ => { lock (Dialogs) Dialogs.Remove(dialog); });
        }

        /// <summary>Back on an open dialog cancels it, as Android's dialogs do: an alert answers false, an action sheet and a prompt null.</summary>
        internal static bool CancelDialog()
        {
            object dialog;
            lock (Dialogs)
                dialog = Dialogs.LastOrDefault();
            switch (dialog)
            {
                case AlertArguments alert:
                    alert.SetResult(false);
                    return true;
                case ActionSheetArguments sheet:
                    sheet.SetResult(null);
                    return true;
                case PromptArguments prompt:
                    prompt.SetResult(null);
                    return true;
                default:
                    return false;
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!_started)
                _application?.SendStart();
            _started = true;
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_paused)
                _application?.SendResume();
            _paused = false;
        }

        protected override void OnPause()
        {
            _paused = true;
            _application?.SendSleep();
            base.OnPause();
        }

        /// <summary>The page on top handles back first; when it doesn't, the activity finishes.</summary>
        public override void OnBackPressed()
        {
            var page = _application?.MainPage;
            if (page?.Navigation.ModalStack.Count > 0)
            {
                page.Navigation.PopModalAsync();
                return;
            }
            if (page?.SendBackButtonPressed() == true)
                return;
            base.OnBackPressed();
        }
    }
}

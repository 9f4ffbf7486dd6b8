/*
 * Coordinates push notifications through one shared instance that is created on first use. It
 * holds the FCM token and keeps the unread count as a badge on the notifications form. It also
 * reacts to notifications that arrive or are tapped. SetFCMToken and Disable both settle a
 * one-shot waiter under a lock, so a GetFCMToken caller that arrives before any token gets that
 * token, sees the wait cancelled, or gives up after one second. NotificationReceivedAsync updates
 * the badge and, in the foreground, shows a toast and refreshes the main menu or notifications
 * form on screen. InvokeNotificationAsync opens a notification's details only when its server
 * matches the current session, and ProcessAction parses an XML action and dispatches it by type.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using MiriTro.ServerModels;
using MiriTro.UI.Pages;
using MiriTro.Utilities;
using MiriTro.Interfaces;
using MiriTro.Enumerations;
using Xamarin.Forms;

namespace MiriTro.Managers
{
    public class PushNotificationManager
    {
        #region Singleton

        public static PushNotificationManager Instance
        {
            // Created on first access and reused for every later access.
            get { return _instance ?? (_instance = new PushNotificationManager()); }
        }

        private PushNotificationManager()
        { }

        private static PushNotificationManager _instance = null;

        #endregion

        private static readonly string NOTIFICATION_FORM_NAME = "Notifications";
        private const int FCM_TOKEN_WAIT_TIMEOUT = 1000;
        public bool Enabled { get; private set; } = true;

        private string _fcmToken;
        private readonly object _lockObj = new object();
        /// <summary>
        /// One-shot waiter for the first token; it is set to null once completed or cancelled, so
        /// later SetFCMToken or Disable calls only update the field and never settle the same
        /// source twice.
        /// </summary>
        private TaskCompletionSource<object> _fcmTokenTask = new TaskCompletionSource<object>();

        public void SetFCMToken(string fcmToken)
        {
            lock (_lockObj)
            {
                _fcmToken = fcmToken;
                if (_fcmTokenTask != null)
                {
                    // Completes the waiter and then drops it, because a second SetResult on the
                    // same source would throw InvalidOperationException.
                    _fcmTokenTask.SetResult(fcmToken);
                    _fcmTokenTask = null;
                }
            }
        }

        public void Disable()
        {
            lock (_lockObj)
            {
                // Clears the token so GetFCMToken returns null from now on, and cancels the waiter
                // so pending callers stop waiting at once instead of running into the timeout.
                Enabled = false;
                _fcmToken = null;
                if (_fcmTokenTask != null)
                {
                    _fcmTokenTask.SetCanceled();
                    _fcmTokenTask = null;
                }
            }
        }

        /// <summary>
        /// Returns the stored token at once when it is non-blank; otherwise waits for the pending
        /// waiter or for FCM_TOKEN_WAIT_TIMEOUT (1000 ms), whichever comes first, then rereads the
        /// field, so the result can still be null.
        /// </summary>
        public async Task<string> GetFCMToken()
        {
            try
            {
                Task fcmTokenTask;
                lock (_lockObj)
                {
                    if (!string.IsNullOrWhiteSpace(_fcmToken))
                    {
                        return _fcmToken;
                    }

                    // The task is captured inside the lock but awaited outside it, since C# does
                    // not allow await inside a lock statement.
                    fcmTokenTask = _fcmTokenTask?.Task;
                }
                // This is null once a token has been set, even a blank one, or once Disable has
                // run; in that case the field is returned without waiting.
                if (fcmTokenTask != null)
                {
                    await Task.WhenAny(fcmTokenTask, Task.Delay(FCM_TOKEN_WAIT_TIMEOUT));
                }
            }
            catch
            { }
            // Read after the wait without the lock; after a timeout or a cancellation it is null
            // unless a token arrived in the meantime.
            return _fcmToken;
        }
        
        public bool HasUnreadNotifications()
        {
            // Unread state comes only from the badge value that NotificationReceivedAsync stores
            // for the notifications form.
            return FormBadgeManager.Instance.GetBadgeValue(NOTIFICATION_FORM_NAME) > 0;
        }

        public async Task OpenNotificationFormAsync()
        {
            await FormManager.Instance.OpenFormByName(NOTIFICATION_FORM_NAME, false);
        }

        public async Task NotificationReceivedAsync(LanveRixNotification notification, bool background)
        {
            // The badge is updated before the background check, so the count stays current even
            // when nothing is shown; a missing notification or missing data resets it to 0.
            FormBadgeManager.Instance.SetBadgeValue(NOTIFICATION_FORM_NAME, (notification?.Data?.UnreadCount) ?? 0);

            // In the background only the badge changes, with no toast and no form refresh.
            if (background)
            {
                return;
            }

            var toastNotificationService = DependencyService.Get<IToastNotification>();
            if (toastNotificationService != null)
            {
                // Show is marshalled onto the main thread with the notification body and a
                // duration argument of 2000.
                Helpers.SafeBeginInvokeOnMainThread(() =>
                {
                    toastNotificationService.Show(notification.Body, 2000);
                });
            }

            // The main menu only needs its badges redrawn, while an open notifications form is
            // fully refreshed with PushNotifications as the loading source.
            if (FormManager.Instance.CurrentForm is MainMenuPage mainMenuPage)
            {
                mainMenuPage.InvalidateBadges();
            }
            else if (FormManager.Instance.CurrentForm is IMiriTroForm form && form.Name == NOTIFICATION_FORM_NAME)
            {
                using (var context = new EventContext(form))
                {
                    await FormManager.Instance.RefreshAllAsync(context, PanelLoadingSources.PushNotifications);
                }
            }
        }

        /// <summary>
        /// Opens the destination item's details and returns silently when data is null, the server
        /// differs (compared case-insensitively; with no session the left side is null and matches
        /// only a null ServerID), the main menu is not showing, or no ID is present.
        /// </summary>
        public async Task InvokeNotificationAsync(LanveRixNotificationData data)
        {
            if (data == null)
            {
                return;
            }

            // check if the server ID from the notification is equal to the current server ID
            if (!string.Equals(SessionManager.Instance?.LoginSession?.ServerID, data.ServerID, StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            // we can only act on the notification if we are on the main menu page 
            if (FormManager.Instance.CurrentForm is MainMenuPage == false)
            {
                return;
            }

            if (data.ID.HasValue == false)
            {
                return;
            }

            // Wraps the numeric ID with the Push_Notification_Destinations table name to build the
            // item key passed to the notifications details form.
            var itemID = new DataID("Push_Notification_Destinations", data.ID.Value).ToStringWithTableName();
            await FormManager.Instance.OpenItemDetailsFormByName(NOTIFICATION_FORM_NAME, itemID);
        }

        /// <summary>
        /// Expects an Action root holding Type and Parameters elements, and returns whether the
        /// action was recognised and carried out; blank input, a missing element or an unknown type
        /// gives false, while malformed XML makes XDocument.Parse throw to the caller.
        /// </summary>
        public async ValueTask<bool> ProcessAction(IMiriTroPage page, string actionXml)
        {
            if (string.IsNullOrWhiteSpace(actionXml))
            {
                return false;
            }

            var actionElement = XDocument.Parse(actionXml)?.Element("Action");
            if (actionElement == null)
            {
                return false;
            }

            var actionTypeElement = actionElement.Element("Type");
            var parametersElement = actionElement.Element("Parameters");

            if (actionTypeElement == null || parametersElement == null)
            {
                return false;
            }

            // Matching is case-insensitive through lowercasing, so "OpenItemDetailsForm" and
            // "openitemdetailsform" both reach the first case.
            switch (actionTypeElement.Value.ToLowerInvariant())
            {
                case "openitemdetailsform":
                    {
                        var formNameElement = parametersElement.Element("FormName");
                        var itemIDElement = parametersElement.Element("ItemID");
                        if (formNameElement == null || itemIDElement == null)
                        {
                            return false;
                        }
                        var itemID = itemIDElement.Value;
                        if (string.IsNullOrWhiteSpace(formNameElement.Value) || string.IsNullOrWhiteSpace(itemID))
                        {
                            return false;
                        }
                        // Runs through InvokeUIAction with delayed progress, and true is returned
                        // only after that await finishes.
                        await Helpers.InvokeUIAction(page, () => FormManager.Instance.OpenItemDetailsFormByName(formNameElement.Value, itemID), ProgressTypes.Delayed);
                        return true;
                    }

                case "message":
                    {
                        var titleElement = parametersElement.Element("Title");
                        var messageElement = parametersElement.Element("Message");
                        if (titleElement == null || messageElement == null)
                        {
                            return false;
                        }
                        // The alert is queued on the main thread and not awaited, so true means
                        // the alert was scheduled, not that the user dismissed it.
                        Helpers.SafeBeginInvokeOnMainThread(() => AlertManager.DisplayAlert(titleElement.Value, messageElement.Value, LocalizationManager.t("OK")), "Failed to DisplayAlert");
                        return true;
                    }

                case "raisehandler":
                    {
                        var handlerManager = new HandlerManager();

                        var handlerNameElement = parametersElement.Element("HandlerName");
                        var handlerParametersElement = parametersElement.Element("HandlerParameters");
                        if (handlerNameElement == null)
                        {
                            return false;
                        }
                        // Unknown handler names fail here, before anything is invoked.
                        if (HandlerManager.HasHandler(handlerNameElement.Value) == false)
                        {
                            return false;
                        }
                        // HandlerParameters is optional, and without it the handler receives no
                        // arguments. Only an Error result counts as a failure.
                        var handlerParameters = handlerParametersElement?.Elements("HandlerParameter")?.Select(p => p.Value)?.ToArray() ?? new string[0];
                        // Invoked with NullMiriTroEntity.Value as the entity and no event context,
                        // since the action comes from a notification rather than from a form item.
                        var handlerResult = await handlerManager.InvokeHandler(NullMiriTroEntity.Value, context: null, handlerNameElement.Value, handlerParameters);
                        if (handlerResult == HandlerManager.HandlerResults.Error)
                        {
                            return false;
                        }
                        return true;
                    }

                default:
                    return false;
            }
        }
    }
}

/*
 * Lets the signed-in user change the password of the active server's account. The constructor
 * builds a rounded panel with a locked username entry, three password entries and a button, and
 * wires the button to a click handler. On click, the handler asks SessionManager to change the
 * password. It then stores the new password for the active server through ServersManager, shows a
 * confirmation, and finally runs the callback passed to the constructor. OnDisposed detaches the
 * button handler and releases the controls and the callback.
 */
using System;
using System.Threading.Tasks;
using MiriTro.Enumerations;
using MiriTro.Managers;
using MiriTro.UI.Navigation;
using MiriTro.UI.Objects;
using MiriTro.Utilities;
using Xamarin.Forms;

namespace MiriTro.UI.Pages
{
    /// <summary>
    /// Change Password Page
    /// </summary>
    public class ChangePasswordPage : MiriTroPage
    {
        MiriTroEntry _userNameEntry;
        MiriTroEntry _oldPasswordEntry;
        MiriTroEntry _newPasswordEntry;
        MiriTroEntry _retypePasswordEntry;
        MiriTroButton _changePasswordButton;
        /// <summary>
        /// Callback supplied by the caller, started only after the password change, the credential
        /// update and the confirmation alert have all completed; it may be null.
        /// </summary>
        Func<Task> _action;

        /// <summary>
        /// Initializes a new instance for the <see cref="ChangePasswordPage"/> class.
        /// </summary>
        public ChangePasswordPage(Func<Task> action)
        {
            _action = action;

            this.Title = LocalizationManager.t("Change Password");
            // Shared HeightRequest for every entry and the button, so all rows of the form have
            // the same height.
            int h = 40;

            // The username entry is disabled and prefilled from the active server, so the user
            // cannot edit the name that is sent to ChangePassword and SetCredentials.
            var stackLayout = new StackLayout
            {
                Margin = new Thickness(20),
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    (_userNameEntry = new MiriTroEntry()
                    {
                        Text = SessionManager.Instance.ActiveServer.UserName,
                        Placeholder = LocalizationManager.t("Username"),
                        HeightRequest = h,
                        IsEnabled = false
                    }),

                    (_oldPasswordEntry = new MiriTroEntry()
                    {
                        Text = "",
                        IsPassword = true,
                        Placeholder = LocalizationManager.t("Old Password"),
                        HeightRequest = h
                    }),

                    (_newPasswordEntry = new MiriTroEntry()
                    {
                        Text = "",
                        IsPassword = true,
                        Placeholder = LocalizationManager.t("New Password"),
                        HeightRequest = h
                    }),

                    (_retypePasswordEntry = new MiriTroEntry()
                    {
                        Text = "",
                        IsPassword = true,
                        Placeholder = LocalizationManager.t("Retype Password"),
                        HeightRequest = h
                    }),

                    (_changePasswordButton = new MiriTroButton()
                    {
                        Text = LocalizationManager.t("Change Password"),
                        Margin = new Thickness(0, 10, 0, 0),
                        HeightRequest = h
                    }),
                }
            };

            var scrollView = new ScrollView()
            {
                BackgroundColor = ThemeManager.Current.FormBackgroundColor,
                Content = new StackLayout()
                {
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(10),
                    Children =
                    {
                        new Grid()
                        {
                            // With no row or column definitions, both children share the single
                            // cell; the rounded box is added first, so it is drawn behind the form
                            // as its panel background.
                            Children =
                            {
                                new MiriTroRoundedBox() { CornerRadius = 10, BackgroundColor = ThemeManager.Current.PanelBackgroundColor},
                                stackLayout
                            }
                        }
                    }
                }
            };

            this.SetProgressContent(scrollView);

            _changePasswordButton.Clicked += OnChangePasswordButton_Clicked;
        }

        async void OnChangePasswordButton_Clicked(object sender, EventArgs e)
        {
            // The steps inside the lambda run in order. If ChangePassword throws, the await stops
            // the lambda there: the credentials are not updated, no alert appears and the callback
            // is skipped.
            await this.InvokeUIAction(async () =>
            {
                await SessionManager.Instance.ChangePassword(_userNameEntry.Text, _oldPasswordEntry.Text, _newPasswordEntry.Text, _retypePasswordEntry.Text);
                // The saved credentials get the new password only after the server-side change has
                // succeeded, so a failed change leaves the stored password as it was.
                await ServersManager.Instance.SetCredentials(SessionManager.Instance.ActiveServer, _userNameEntry.Text, _newPasswordEntry.Text);
                await AlertManager.DisplayAlert(LocalizationManager.t("Password Changed"), LocalizationManager.t("Password changed successfully"), LocalizationManager.t("OK"));
                // The callback is started only after the alert call completes; the
                // null-conditional skips it when no callback was given.
                _action?.Invoke();
            },
            ProgressTypes.Delayed);
        }

        protected override void OnDisposed()
        {
            Helpers.Release(ref _action);

            Helpers.Release(ref _userNameEntry);
            Helpers.Release(ref _oldPasswordEntry);
            Helpers.Release(ref _newPasswordEntry);
            Helpers.Release(ref _retypePasswordEntry);

            if (_changePasswordButton != null)
            {
                // Detach the handler before releasing the button, so the button no longer holds a
                // delegate back to this page.
                _changePasswordButton.Clicked -= OnChangePasswordButton_Clicked;
                Helpers.Release(ref _changePasswordButton);
            }

            base.OnDisposed();
        }
    }
}

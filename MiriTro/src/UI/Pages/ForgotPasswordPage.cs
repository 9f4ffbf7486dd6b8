/*
 * Resets a forgotten password for one server in two stages. The first panel takes a user name,
 * editable only when the server has no saved credentials, and its button asks SessionManager to
 * send a PIN by email. The second panel takes that PIN plus the new password twice. Its button
 * resets the password, saves the new credentials for the server, shows a confirmation, and then
 * logs in to that same server. SetPIN lets other code fill the PIN entry, and OnDisposed detaches
 * both button handlers and releases the controls.
 */
using System;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.UI.Navigation;
using MiriTro.UI.Objects;
using MiriTro.Utilities;
using Xamarin.Forms;
using MiriTro.Enumerations;

namespace MiriTro.UI.Pages
{
    public class ForgotPasswordPage : MiriTroPage
    {
        MiriTroLabel _pinLabel;
        MiriTroButton _requestPINButton;
        MiriTroButton _resetPasswordButton;
        MiriTroEntry _userNameEntry;
        MiriTroEntry _newPasswordEntry;
        MiriTroEntry _retypePasswordEntry;
        MiriTroEntry _pinEntry;
        /// <summary>
        /// Server whose account is being reset: it is passed to every SessionManager call and to
        /// SetCredentials, and it is the target of the final login.
        /// </summary>
        IServer _server;

        public ForgotPasswordPage(IServer server)
        {
            _server = server;

            this.Title = LocalizationManager.t("Forgot Password");
            int h = 40;

            // The username entry is locked when the server already has saved credentials, so the
            // stored name is used as is; otherwise the user types the name.
            var stackLayout = new StackLayout
            {
                Margin = new Thickness(20),
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    (_pinLabel = new MiriTroLabel
                    {
                        Text = LocalizationManager.t("To change your password, you need to request a PIN, once you receive it via email you can use it to change your password"),
                    }),

                    (_userNameEntry = new MiriTroEntry()
                    {
                        Text = server.UserName,
                        Placeholder = LocalizationManager.t("Username"),
                        HeightRequest = h,
                        IsEnabled = !server.CredentialsSaved
                    }),

                    (_requestPINButton = new MiriTroButton()
                    {
                        Text = LocalizationManager.t("Request PIN"),
                        Margin = new Thickness(0, 0, 0, 0),
                        HeightRequest = 40
                    }),
                }
            };

            AccessibilityManager.Accessibility(_pinLabel).Include();

            _requestPINButton.Clicked += RequestPINButton_Clicked;

            // Second panel, for the reset itself. Nothing here disables it before a PIN is
            // requested, so a PIN typed by hand or filled in through SetPIN can be used directly.
            var stackLayout2 = new StackLayout
            {
                Margin = new Thickness(20),
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    (_pinEntry = new MiriTroEntry()
                    {
                        Text = "",
                        Placeholder = LocalizationManager.t("PIN"),
                        HeightRequest = h,
                        Keyboard = Keyboard.Url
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

                    (_resetPasswordButton = new MiriTroButton()
                    {
                        Text = LocalizationManager.t("Change Password"),
                        Margin = new Thickness(0, 10, 0, 0),
                        HeightRequest = 40,
                    }),
                }
            };

            _resetPasswordButton.Clicked += ResetPasswordButton_Clicked;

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
                            // Each panel is a one-cell Grid in which the rounded box, added first,
                            // sits behind the stack layout as its background; the outer layout
                            // stacks the two panels vertically.
                            Children =
                            {
                                new MiriTroRoundedBox() { CornerRadius = 10, BackgroundColor = ThemeManager.Current.PanelBackgroundColor},
                                stackLayout
                            }
                        },

                        new Grid()
                        {
                            Children =
                            {
                                new MiriTroRoundedBox() { CornerRadius = 10, BackgroundColor = ThemeManager.Current.PanelBackgroundColor},
                                stackLayout2
                            }
                        },
                    }
                }
            };

            this.SetProgressContent(scrollView);
        }        

        async void RequestPINButton_Clicked(object sender, EventArgs e)
        {
            // If RequestPIN throws, the await stops the lambda there, and the alert telling the
            // user to check their inbox is not shown.
            await this.InvokeUIAction(async () =>
            {
                await SessionManager.Instance.RequestPIN(_server, _userNameEntry.Text);
                await AlertManager.DisplayAlert(LocalizationManager.t("Request PIN"), LocalizationManager.t("Please check your inbox for a message with your PIN"), LocalizationManager.t("OK"));
            },
            ProgressTypes.Delayed);
        }

        async void ResetPasswordButton_Clicked(object sender, EventArgs e)
        {
            await this.InvokeUIAction(async () =>
            {
                // Order matters here. The reset must succeed before the new password is saved for
                // the server, and login is attempted only after the save and the confirmation; an
                // exception at any step skips every later step.
                await SessionManager.Instance.ResetPassword(_server, _userNameEntry.Text, _pinEntry.Text, _newPasswordEntry.Text, _retypePasswordEntry.Text);
                await ServersManager.Instance.SetCredentials(_server, _userNameEntry.Text, _newPasswordEntry.Text);
                await AlertManager.DisplayAlert(LocalizationManager.t("Password Changed"), LocalizationManager.t("Password changed successfully"), LocalizationManager.t("OK"));
                await SessionManager.Instance.PerformLogin(this, _server);
            },
            ProgressTypes.Delayed);
        }

        /// <summary>
        /// Fills the PIN entry from code outside the page, so the user only has to type the new
        /// password twice before resetting.
        /// </summary>
        public void SetPIN(string pin)
        {
            _pinEntry.Text = pin;
        }

        protected override void OnDisposed()
        {
            Helpers.Release(ref _pinLabel);
            Helpers.Release(ref _server);

            Helpers.Release(ref _userNameEntry);
            Helpers.Release(ref _newPasswordEntry);
            Helpers.Release(ref _retypePasswordEntry);
            Helpers.Release(ref _pinEntry);

            // Each button's Clicked handler is detached before the button is released, so neither
            // button keeps a delegate to this page.
            if (_requestPINButton != null)
            {
                _requestPINButton.Clicked -= RequestPINButton_Clicked;
                Helpers.Release(ref _requestPINButton);
            }

            if (_resetPasswordButton != null)
            {
                _resetPasswordButton.Clicked -= ResetPasswordButton_Clicked;
                Helpers.Release(ref _resetPasswordButton);
            }

            base.OnDisposed();
        }
    }
}

/*
 * Builds a form for creating or editing one server entry, then saves it and either closes the page
 * or logs in to it. All three constructors pick a server object and a mode and pass them to Init,
 * which builds the controls from the server's current values. The username and password fields
 * exist only for non-OAuth servers, so later reads use null-conditional access. Both the add
 * button and the "Forgot Password" context option save through ServersManager first; a
 * ValidationException shows an alert and stops the action.
 */
namespace MiriTro.UI.Pages
{
    using System;
    using System.Threading.Tasks;
    using Enumerations;
    using Interfaces;
    using Managers;
    using Navigation;
    using Objects;
    using UI;
    using Utilities;
    using Xamarin.Forms;

    public class ServerPage : MiriTroPage
    {
        #region Private Enums

        /// <summary>
        /// Sets the page title, the button text, what happens after a save, and whether "Forgot
        /// Password" is offered. A duplicated server is handled as NewServer.
        /// </summary>
        private enum ScreenModes
        {
            NewServer,
            EditServer,
        }

        #endregion

        #region Private Members

        /// <summary>
        /// The object that SaveServer writes the form values into. For new servers it comes from
        /// ServersManager.NewServer.
        /// </summary>
        private IServer _server;
        private Label _labelTitle;
        private MiriTroEntry _serverNameEntry;
        private MiriTroEntry _urlEntry;
        /// <summary>
        /// Stays null for PremiseOAuth servers, because Init never creates the credential fields
        /// for them.
        /// </summary>
        private MiriTroEntry _userNameEntry;
        private MiriTroEntry _passwordEntry;
        private ScreenModes _screenMode;
        private Label _labelWarningPrompt;
        private MiriTroButton _addButton;

        #endregion

        #region Public Constructors

        public ServerPage(ServerTypes serverType)
        {
            this.Init(ServersManager.Instance.NewServer(serverType), ScreenModes.NewServer);
        }

        /// <summary>
        /// The server type comes from the app link, and the link info is passed on so NewServer can
        /// prefill the new object.
        /// </summary>
        public ServerPage(AppLinkServerInfo appLinkServerInfo)
        {
            this.Init(ServersManager.Instance.NewServer(appLinkServerInfo.ServerType, appLinkServerInfo),
                ScreenModes.NewServer);
        }

        /// <summary>
        /// When duplicate is true, the page works as a new server: it shows "Add Server" and may
        /// log in after saving instead of only closing.
        /// </summary>
        public ServerPage(IServer server, bool duplicate)
        {
            this.Init(server, duplicate ? ScreenModes.NewServer : ScreenModes.EditServer);
        }

        #endregion

        #region Private Methods

        private void Init(IServer server, ScreenModes screenMode)
        {
            this._server = server;
            this._screenMode = screenMode;
            this.Title = screenMode == ScreenModes.EditServer ? LocalizationManager.t("Edit Server") : LocalizationManager.t("New Server");
            var mainGrid = new Grid()
            {
                Padding = 10,
                RowSpacing = 5,
            };

            // Server types other than the two listed get an empty title.
            mainGrid.Children.AddVertical(this._labelTitle = new Label()
            {
                Text = this._server.ServerType switch
                {
                    ServerTypes.Premise => LocalizationManager.t("On Premise Server"),
                    ServerTypes.PremiseOAuth => LocalizationManager.t("On Premise OAuth"),
                    _ => "",
                },
                FontAttributes = FontAttributes.Bold,
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(0, 5),
            });

            // The screen-reader name is taken from the title text, so it follows the same
            // localized string.
            AccessibilityManager.Accessibility(this._labelTitle).Set()
                .Name(this._labelTitle.Text);

            mainGrid.Children.AddVertical(this._serverNameEntry = new MiriTroEntry()
            {
                Text = this._server.ServerName,
                Placeholder = LocalizationManager.t("Description (Optional)"),
                HeightRequest = 40,
                Keyboard = Keyboard.Text,
            });

            mainGrid.Children.AddVertical(this._urlEntry = new MiriTroEntry()
            {
                Text = this._server.PremiseUrl,
                Placeholder = LocalizationManager.t("URL"),
                HeightRequest = 40,
                Keyboard = Keyboard.Url,
            });

            // OAuth servers get no credential fields, which leaves the username, password and
            // warning fields null for them.
            if (this._server.ServerType != ServerTypes.PremiseOAuth)
            {
                mainGrid.Children.AddVertical(this._userNameEntry = new MiriTroEntry()
                {
                    Text = this._server.CredentialsSaved ? this._server.UserName : "",
                    Placeholder = LocalizationManager.t("Username (Optional)"),
                    HeightRequest = 40,
                    IsVisible = this._server.ServerType != ServerTypes.PremiseOAuth,
                });

                mainGrid.Children.AddVertical(this._passwordEntry = new MiriTroEntry()
                {
                    Text = this._server.CredentialsSaved ? this._server.Password : "",
                    Placeholder = LocalizationManager.t("Password (Optional)"),
                    IsPassword = true,
                    HeightRequest = 40,
                });

                // The warning appears only together with the credential fields it describes.
                mainGrid.Children.AddVertical(this._labelWarningPrompt = new Label()
                {
                    Text = LocalizationManager.t("App will prompt for username and password if both fields are left blank"),
                });

                AccessibilityManager.Accessibility(this._labelWarningPrompt).Set()
                    .Name(this._labelWarningPrompt.Text);
            }

            this._addButton = new MiriTroButton()
            {
                Text = screenMode == ScreenModes.EditServer ? LocalizationManager.t("Update Server") : LocalizationManager.t("Add Server"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 40,
                Margin = new Thickness(0, 5, 0, 0),
            };

            // OnDisposed removes this handler before it releases the button.
            this._addButton.Clicked += this.OnAddButtonClicked;

            mainGrid.Children.AddVertical(this._addButton);

            // The form sits in a rounded frame inside a scroll view, so tall content can still
            // scroll on small screens.
            this.SetProgressContent(new ScrollView()
            {
                BackgroundColor = ThemeManager.Current.FormBackgroundColor,
                Padding = 10,
                Content = new Frame
                {
                    Margin = 0,
                    Padding = 0,
                    VerticalOptions = LayoutOptions.Start,
                    CornerRadius = 10,
                    BackgroundColor = ThemeManager.Current.PanelBackgroundColor,
                    Content = mainGrid
                },
            });
        }

        /// <summary>
        /// This is an async void event handler. Its work runs through Helpers.InvokeUIAction with a
        /// delayed progress indicator.
        /// </summary>
        private async void OnAddButtonClicked(object sender, EventArgs e)
        {
            await Helpers.InvokeUIAction(this, async () =>
            {
                try
                {
                    // For OAuth servers the username and password are passed as null, because
                    // those fields were never created.
                    await ServersManager.Instance.SaveServer(this._server, this._serverNameEntry.Text, this._urlEntry.Text,
                        this._userNameEntry?.Text, this._passwordEntry?.Text);
                }
                catch (ValidationException ex)
                {
                    // The alert is posted to the main thread. Returning here keeps the page open
                    // so the user can correct the input.
                    Helpers.SafeBeginInvokeOnMainThread(() =>
                        AlertManager.DisplayAlert(LocalizationManager.t("Error"), ex.Message, LocalizationManager.t("OK")));
                    return;
                }

                // Checked after SaveServer. An edit, or a Premise server without saved
                // credentials, only closes the page. A new OAuth server, or a new Premise server
                // with saved credentials, logs in right away.
                if (this._screenMode == ScreenModes.EditServer ||
                    (!this._server.CredentialsSaved && this._server.ServerType == ServerTypes.Premise))
                {
                    await FormManager.Instance.CloseTopAsync();
                }
                else
                {
                    try
                    {
                        await SessionManager.Instance.PerformLogin(this, this._server);
                    }
                    catch
                    {
                        // After a failed login the session is logged out so no partial session
                        // remains. The rethrow then passes the error to the outer InvokeUIAction.
                        await Helpers.InvokeUIAction(this, () => SessionManager.Instance.PerformLogout(),
                            ProgressTypes.Delayed, false, false);
                        throw;
                    }
                }
            }, ProgressTypes.Delayed, true, false);
        }

        #endregion

        #region Public Methods

        public override bool IsRoot => false;

        /// <summary>
        /// "Forgot Password" is offered only when editing, and only if CanChangePassword accepts
        /// the username as currently typed. Otherwise this returns null.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<ContextMenuInfo> GetExtraContextMenuOptions()
        {
            if (this._screenMode == ScreenModes.EditServer)
            {
                if (ServersManager.Instance.CanChangePassword(this._server, this._userNameEntry?.Text))
                {
                    return new [] { new ContextMenuInfo(LocalizationManager.t("Forgot Password")) };
                }
            }

            return null;
        }

        /// <summary>
        /// Matches the selection against the localized label, so the text must stay the same as in
        /// GetExtraContextMenuOptions.
        /// </summary>
        protected override Task OnProcessExtraContextMenuAsync(string selectedOption)
        {
            return Helpers.InvokeUIAction(this, async () =>
            {
                if (selectedOption == LocalizationManager.t("Forgot Password"))
                {
                    try
                    {
                        // Saves any unsaved edits first, so ForgotPasswordPage gets the server
                        // with the values now on screen.
                        await ServersManager.Instance.SaveServer(this._server, this._serverNameEntry.Text, this._urlEntry.Text,
                            this._userNameEntry?.Text, this._passwordEntry?.Text);
                    }
                    catch (ValidationException ex)
                    {
                        Helpers.SafeBeginInvokeOnMainThread(() =>
                            AlertManager.DisplayAlert(LocalizationManager.t("Error"), ex.Message, LocalizationManager.t("OK")));
                        return;
                    }

                    await NavigationHelper.PushPageAsync(new ForgotPasswordPage(this._server));
                }
            }, ProgressTypes.Delayed, false, false);
        }

        /// <summary>
        /// Releases the server and every control. Credential fields that were never created are
        /// still passed to Release.
        /// </summary>
        protected override void OnDisposed()
        {
            Helpers.Release(ref this._server);
            Helpers.Release(ref this._labelTitle);
            Helpers.Release(ref this._labelWarningPrompt);
            Helpers.Release(ref this._serverNameEntry);
            Helpers.Release(ref this._urlEntry);
            Helpers.Release(ref this._userNameEntry);
            Helpers.Release(ref this._passwordEntry);

            // The handler is detached before the button is released, so the disposed page is no
            // longer referenced from the button's event.
            if (this._addButton != null)
            {
                this._addButton.Clicked -= this.OnAddButtonClicked;
                Helpers.Release(ref this._addButton);
            }

            base.OnDisposed();
        }

        #endregion
    }
}

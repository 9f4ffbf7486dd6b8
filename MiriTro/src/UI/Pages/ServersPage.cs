/*
 * Shows the saved servers as a wrapping grid of image buttons and acts as the root page. An
 * ObservableCollection is bound to a FlexLayout, so each server added to it creates a button
 * through CreateServerButton, sized from the main grid's current width. RefreshServers reloads
 * that collection from ServersManager whenever the grid changes size and on every appearance after
 * the first. Tapping a button logs in, and a long press offers delete, duplicate, edit and
 * possibly forgot password. The plus button asks for a server type and opens ServerPage. App-link
 * info given to the constructor is used once, on appearing, to open a prefilled new-server page
 * unless a matching server exists.
 */
namespace MiriTro.UI.Pages
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Threading;
    using System.Threading.Tasks;
    using Enumerations;
    using Managers;
    using Navigation;
    using Objects;
    using UI;
    using Utilities;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    public class ServersPage : MiriTroPage
    {
        #region Private Classes

        /// <summary>
        /// A server tile whose server is whatever item the bindable layout set as its
        /// BindingContext.
        /// </summary>
        private class ServerButton : MiriTroImageButton
        {
            public Interfaces.IServer Server => this.BindingContext as Interfaces.IServer;

            public string AccessibilityText { get; private set; }

            public ServerButton()
            {
                this.FontSize = 9;
                this.ImageBackgroundColor = ThemeManager.Current.FormBackgroundColor;
                this.Margin = new Thickness(0, 0, 0, 5);
            }

            /// <summary>
            /// Runs when the layout assigns a server. It skips work on disposed buttons or
            /// non-server contexts, then sets the spoken text and picks the icon by server type.
            /// </summary>
            protected override void OnBindingContextChanged()
            {
                base.OnBindingContextChanged();

                if (this.IsDisposed || this.Server == null)
                {
                    return;
                }

                AccessibilityText = LocalizationManager.t("Server Connection") + " " + this.Server.ToString();

                if (this.Server.ServerType == Interfaces.ServerTypes.PremiseOAuth)
                {
                    this.ImageSource = ImageSource.FromFile("CylindersOAuth.png");
                }
                else
                {
                    this.ImageSource = ImageSource.FromFile("Server.png");
                }
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// The first appearance skips RefreshServers. The initial fill comes from
        /// MainGrid_SizeChanged once the grid gets a size.
        /// </summary>
        private bool _firstAppear = true;
        private AppLinkServerInfo _appLinkServerInfo;
        private ObservableCollection<Interfaces.IServer> _servers = new ObservableCollection<Interfaces.IServer>();
        /// <summary>
        /// Set by AddServer when it opens a new-server page. After that, later appearances no
        /// longer show the version-changes popup.
        /// </summary>
        private bool _autoAddServer;
        private MiriTroImageButton _newServerButton;
        private FlexLayout _serversPanel;
        /// <summary>
        /// Holds every button the template creates, so OnDisposed can release them all together.
        /// </summary>
        private DisposableItems _serverButtons = new DisposableItems();
        private Grid _mainGrid;

        #endregion

        #region Constructors

        public ServersPage(AppLinkServerInfo appLinkServerInfo = null)
        {
            this._appLinkServerInfo = appLinkServerInfo;
            this.Title = LocalizationManager.t("Servers");
            this.InitLayout();
        }

        #endregion

        #region Private Methods

        private void InitLayout()
        {
            this._newServerButton = new MiriTroImageButton()
            {
                ImageSource = ImageSource.FromFile("CirclePlusGreen.png"),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Fill,
                VerticalContentOptions = LayoutOptions.Center,
                WidthRequest = 50,
                Text = LocalizationManager.t("New Server"),
                HideText = true,
                ImageBackgroundColor = Color.Transparent,
            };

            this._newServerButton.SetSinglePressed(this.OnServerButtonSinglePressed);

            // The rows are a 50-unit header with the title and plus button, a 1-unit separator
            // line, and the scrolling server panel filling the rest.
            this._mainGrid = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition() {Height = new GridLength(50)},
                    new RowDefinition() {Height = 1},
                    new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)},
                },

                RowSpacing = 0,
                Children =
                {
                    new Grid()
                    {
                        BackgroundColor = ThemeManager.Current.FormBackgroundColor,
                        Children =
                        {
                            new Label()
                            {
                                Text = LocalizationManager.t("Servers"),
                                HorizontalTextAlignment = TextAlignment.Center,
                                VerticalTextAlignment = TextAlignment.Center,
                                FontSize = 20,
                                FontAttributes = FontAttributes.Bold,
                            },

                            this._newServerButton,
                        },
                    },
                },
            };

            this._serversPanel = new FlexLayout()
            {
                Wrap = FlexWrap.Wrap,
                Direction = FlexDirection.Row,
                JustifyContent = FlexJustify.Start,
                AlignItems = FlexAlignItems.Start,
                AlignContent = FlexAlignContent.Start,
                Padding = new Thickness(0, 10),
            };

            // Each item in _servers gets a fresh ServerButton from CreateServerButton. Its width
            // therefore reflects the grid width at the moment it is created.
            BindableLayout.SetItemTemplate(this._serversPanel, new DataTemplate(this.CreateServerButton));

            BindableLayout.SetItemsSource(this._serversPanel, this._servers);

            // Every size change rebuilds the collection, so buttons are created again with widths
            // for the new size.
            this._mainGrid.SizeChanged += this.MainGrid_SizeChanged;

            this._mainGrid.Children.Add(new MiriTroRoundedBox()
            {
                BackgroundColor = ThemeManager.Current.LanveRixBlue
            }, 0, 1);

            this._mainGrid.Children.Add(new ScrollView()
            {
                Padding = new Thickness(0, 10),
                Content = this._serversPanel
            }, 0, 2);

            this.SetProgressContent(this._mainGrid);
        }

        private void MainGrid_SizeChanged(object sender, EventArgs e)
        {
            Helpers.InvokeUIAction(this, this.RefreshServers, ProgressTypes.Delayed, false);
        }

        /// <summary>
        /// Splits the grid width into equal columns of at least 110 units. For example, a width of
        /// 500 gives panelWidth 490, columns 4 and columnWidth 122. If the width is under 120,
        /// including before layout when it is not yet set, columns is 0 and the division throws;
        /// the catch then logs the error and returns null.
        /// </summary>
        private ServerButton CreateServerButton()
        {
            try
            {
                var panelWidth = (int)this._mainGrid.Width - 10;
                var optimalWidth = 110;
                var columns = panelWidth / optimalWidth;
                var columnWidth = (panelWidth / columns);

                var result = new ServerButton
                {
                    ImageSize = 64,
                    WidthRequest = columnWidth
                };

                // The text is bound to the whole server object, so the caption shows that object
                // converted to text.
                result.SetBinding(MiriTroImageButton.TextProperty, new Binding("."));
                result.SetSinglePressed(this.OnServerSinglePressed);
                result.SetLongPressed(this.OnServerLongPressed);
                this._serverButtons.Add(result);

                return result;
            }
            catch (Exception ex)
            {
                LogManager.Error(ex, nameof(CreateServerButton), true);
                return null;
            }
        }

        /// <summary>
        /// Opens a ServerPage for the chosen type. Cancel or any other result matches neither
        /// option and does nothing.
        /// </summary>
        private async void OnServerButtonSinglePressed(object sender)
        {
            await Helpers.InvokeUIAction(this, async () =>
            {
                var options = new string[] { LocalizationManager.t("On Premise Server"), LocalizationManager.t("On Premise OAuth") };
                string selectedOption;

                // The progress spinner is paused while the page waits for the user's choice.
                using (this.PauseSpinner())
                {
                    selectedOption = await this.DisplayActionSheet(LocalizationManager.t("Server Type"), LocalizationManager.t("Cancel"), null, options);
                }

                if (selectedOption == options[0])
                {
                    await NavigationHelper.PushPageAsync(new ServerPage(Interfaces.ServerTypes.Premise));
                }
                else if (selectedOption == options[1])
                {
                    await NavigationHelper.PushPageAsync(new ServerPage(Interfaces.ServerTypes.PremiseOAuth));
                }
            }, ProgressTypes.Delayed, true, false);
        }

        protected override void OnAppearing()
        {
            Helpers.InvokeUIAction(this, () =>
            {
                if (this._firstAppear)
                {
                    this._firstAppear = false;
                }
                else
                {
                    this.RefreshServers();
                }

                // The link info is cleared before use, so a later appearance cannot handle the
                // same link again.
                if (this._appLinkServerInfo != null)
                {
                    var appLinkServerInfo = this._appLinkServerInfo;
                    this._appLinkServerInfo = null;

                    // Waits 500 ms on a background task and then runs AddServer on the UI
                    // synchronization context captured here.
                    Task.Factory.StartNew(() => Thread.Sleep(500)).ContinueWith((t) => this.AddServer(appLinkServerInfo), TaskScheduler.FromCurrentSynchronizationContext());
                }
                else if (!this._autoAddServer)
                {
                    // Shown only when no app link is waiting and no automatic add has happened.
                    Task.Factory.StartNew(() => Thread.Sleep(500)).ContinueWith((t) => VersionManager.ShowChanges(), TaskScheduler.FromCurrentSynchronizationContext());
                }
            }, ProgressTypes.Delayed, false);

            base.OnAppearing();
        }

        public override bool IsRoot => true;

        public override bool ShowSettingsMenuOption => true;

        /// <summary>
        /// Returns when the collection is null. Clearing and refilling it makes the bound panel
        /// rebuild all its buttons.
        /// </summary>
        private void RefreshServers()
        {
            if (this._servers == null)
            {
                return;
            }
            this._servers.Clear();
            foreach (var server in ServersManager.Instance.GetServers())
            {
                this._servers.Add(server);
            }
        }

        /// <summary>
        /// Options are matched by position: delete, duplicate, edit, and "Forgot Password" only
        /// when CanChangePassword allows it. That is why the fourth check first tests Count.
        /// </summary>
        private async void OnServerLongPressed(object sender)
        {
            await Helpers.InvokeUIAction(this, async () =>
            {
                var server = (sender as ServerButton).Server;
                var options = new List<string>
                {
                    LocalizationManager.t("Delete Server"),
                    LocalizationManager.t("Duplicate Server"),
                    LocalizationManager.t("Edit Server"),
                };

                if (ServersManager.Instance.CanChangePassword(server))
                {
                    options.Add(LocalizationManager.t("Forgot Password"));
                }

                string selectedOption;

                using (this.PauseSpinner())
                {
                    selectedOption =
                        await this.DisplayActionSheet(LocalizationManager.t("Options"), LocalizationManager.t("Cancel"), null, options.ToArray());
                }

                if (selectedOption == options[0])
                {
                    await ServersManager.Instance.DeleteServer(server);
                    // Reloads the list so the deleted server's button goes away.
                    this.RefreshServers();
                }
                else if (selectedOption == options[1])
                {
                    // The copy from DuplicateServer opens in new-server mode, so saving it adds an
                    // entry rather than updating the original.
                    await NavigationHelper.PushPageAsync(new ServerPage(ServersManager.Instance.DuplicateServer(server), true));
                }
                else if (selectedOption == options[2])
                {
                    await NavigationHelper.PushPageAsync(new ServerPage(server, false));
                }
                else if (options.Count > 3 && selectedOption == options[3])
                {
                    await NavigationHelper.PushPageAsync(new ForgotPasswordPage(server));
                }
            }, ProgressTypes.None, false);
        }

        /// <summary>
        /// Announces the connection for screen readers, then logs in. If InvokeUIAction reports
        /// failure, it logs out to clear any partial session.
        /// </summary>
        private async void OnServerSinglePressed(object sender)
        {
            AccessibilityManager.Accessibility(this)?.Announce(LocalizationManager.t("Connecting"));

            var loggedIn = await Helpers.InvokeUIAction(this, () =>
                SessionManager.Instance.PerformLogin(this, (sender as ServerButton).Server), ProgressTypes.Delayed);

            if (!loggedIn)
            {
                await Helpers.InvokeUIAction(this, () => SessionManager.Instance.PerformLogout(), ProgressTypes.Delayed, false);
            }
        }

        /// <summary>
        /// Does nothing when a server of the same type already has the link's URL, compared
        /// case-insensitively with a null URL counted as empty. Otherwise it marks the automatic
        /// add and opens a prefilled ServerPage.
        /// </summary>
        public async void AddServer(AppLinkServerInfo appLinkServerInfo)
        {
            foreach (var server in ServersManager.Instance.GetServers())
            {
                if (server.ServerType == appLinkServerInfo.ServerType && (server.PremiseUrl ?? "").Equals(appLinkServerInfo.URL, StringComparison.CurrentCultureIgnoreCase))
                {
                    return;
                }
            }

            this._autoAddServer = true;
            await NavigationHelper.PushPageAsync(new ServerPage(appLinkServerInfo));
        }

        protected override void OnDisposed()
        {
            Helpers.Release(ref this._servers);
            Helpers.Release(ref this._serversPanel);
            Helpers.Release(ref this._newServerButton);
            Helpers.Release(ref this._serverButtons);

            // The size handler is detached before the grid is released, so a late resize cannot
            // call RefreshServers on a disposed page.
            if (this._mainGrid != null)
            {
                this._mainGrid.SizeChanged -= this.MainGrid_SizeChanged;
                Helpers.Release(ref this._mainGrid);
            }

            base.OnDisposed();
        }

        #endregion
    }
}

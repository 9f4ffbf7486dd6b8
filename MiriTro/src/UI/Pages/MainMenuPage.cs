/*
 * Runs the app's root main menu screen. It loads menu groups from the web service, shows each
 * group as a titled, horizontally scrolling row of image buttons, and keeps the per-form badge
 * counts on those buttons current. Show resets navigation, installs a new page as the
 * application's main page and awaits InitScreen. InitScreen makes sure the user is logged in,
 * loads the menu, and only then lets OnAppearing download badges. A button press travels from
 * MenuOptionButton through a callback handed down the view constructors to ProcessMenuOption,
 * which either opens a form or invokes a handler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.UI.Navigation;
using MiriTro.Managers.Web;
using MiriTro.Utilities;
using MiriTro.UI.Objects;
using ObservableCollections = System.Collections.ObjectModel;

namespace MiriTro.UI.Pages {
    public class MainMenuPage : MiriTroPage {
        public override bool ShowSettingsMenuOption => true;
        public override bool ShowLogoutMenuOption => true;
        public override bool ShowNotifications => true;
        public override bool ShowServerConnection => true;
        public override bool IsRoot => true;

        MenuGroupCollectionView _menuGroupCollectionView;
        /// <summary>
        /// Stays false until InitScreen has finished login and the first menu load, so an
        /// OnAppearing during startup does not download badges.
        /// </summary>
        bool _badgeRefreshEnabled;

        public MainMenuPage() {
            Title = LocalizationManager.t("Main Menu");

            _menuGroupCollectionView = new MenuGroupCollectionView(this);
            SetProgressContent(_menuGroupCollectionView);
        }
        /// <summary>
        /// Reloads every group and then refreshes the shell. The null check covers the case where
        /// the group view has already been released.
        /// </summary>
        public async Task RefreshAsync() {
            if (_menuGroupCollectionView != null) {
                await _menuGroupCollectionView.RefreshAll();
            }
            RefreshShell();
        }

        /// <summary>
        /// InvokeUIAction returning false means the login or the first refresh did not complete,
        /// and that is turned into an exception for Show's caller. The post-login initializer runs
        /// only after success, and is skipped when no IAppInitializer is registered.
        /// </summary>
        async Task InitScreen() {
            if (await this.InvokeUIAction(async () => {
                await SessionManager.Instance.EnsureLoggedIn();
                await RefreshAsync();
                _badgeRefreshEnabled = true;
            }, ProgressTypes.Delayed, false, false) == false)
                throw new Exception("Failed to initialize application");

            DependencyService.Get<IAppInitializer>()?.InitializeAfterLogin();
        }
        public static async Task Show() {
            // Errors while popping the old navigation stack are swallowed, because the main page
            // is replaced right after anyway.
            try {
                if (App.MainNavigationPage is MiriTroNavigationPage vdNavPage)
                    await vdNavPage.PopToRootAsync(false);
            } catch {; }

            // The new page is installed as the main page before InitScreen is awaited, so the
            // startup work runs on the visible page.
            var initializedScreen = new MainMenuPage();
            Application.Current.MainPage = new MiriTroNavigationPage(initializedScreen);
            await initializedScreen.InitScreen();
        }

        protected override void OnAppearing() {
            base.OnAppearing();

            // Badges are downloaded again each time the menu reappears. TryRefreshBadges is async
            // void, so OnAppearing does not wait for it.
            TryRefreshBadges();
            VersionManager.ShowChanges();
        }

        /// <summary>
        /// Does nothing until _badgeRefreshEnabled is set. It downloads badge values into
        /// FormBadgeManager, then copies them into the bound menu options through InvalidateBadges.
        /// </summary>
        async void TryRefreshBadges() {
            if (_menuGroupCollectionView != null && _badgeRefreshEnabled) {
                await this.InvokeUIAction(async () => {
                    await FormBadgeManager.Instance.DownloadBadgesAsync();
                    InvalidateBadges();
                }, ProgressTypes.Delayed, false, true);
            }
        }

        protected override void OnDisposed() {
            Helpers.Release(ref _menuGroupCollectionView);
            base.OnDisposed();
        }

        /// <summary>
        /// Async void, so callers cannot await it. It copies the stored badge values onto the bound
        /// options and then refreshes the shell.
        /// </summary>
        public async void InvalidateBadges() {
            await _menuGroupCollectionView.InvalidateBadgesAsync();

            RefreshShell();
        }

        class MenuGroupCollectionView : ContentView, IDisposable {
            CollectionView _collectionView;
            MainMenuPage _parent;
            RefreshView _refreshView;

            /// <summary>
            /// Tracks every group view the item template creates, so Dispose can release them all.
            /// </summary>
            DisposableItems<MenuGroupView> _menuGroupViews = new DisposableItems<MenuGroupView>();
            ObservableCollections.ObservableCollection<ServerModels.MenuGroup> _menuGroups = new ObservableCollections.ObservableCollection<ServerModels.MenuGroup>();
            readonly Disposer _disposer = new Disposer();

            /// <summary>
            /// The lock is taken without waiting. RefreshAll and InvalidateBadgesAsync return at
            /// once if it is held, so a badge update requested during a full reload is dropped, not
            /// queued. Dispose takes it and never releases it.
            /// </summary>
            ISyncLock RefreshLock = ISyncLock.CreateLock();

            public MenuGroupCollectionView(MainMenuPage parent) {
                _parent = parent;

                Padding = new Thickness(0, 20, 0, 0);

                _collectionView = new CollectionView() {
                    BackgroundColor = ThemeManager.Current.FormBackgroundColor,
                    ItemTemplate = new DataTemplate(CreateMenuGroupContainer),
                    SelectionMode = SelectionMode.None,
                    ItemsSource = _menuGroups,
                    EmptyView = new Label() {
                        Text = LocalizationManager.t("No data available"),
                        FontSize = 16,
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalTextAlignment = TextAlignment.Center,
                        Margin = new Thickness(0, 0, 0, 100),
                        IsVisible = false
                    }
                };

                _refreshView = new RefreshView() {
                    Content = _collectionView
                };
                // A pull-to-refresh gesture reloads the whole menu through the parent page.
                _refreshView.Refreshing += OnRefreshView_Refreshing;

                Content = _refreshView;
            }
            async void OnRefreshView_Refreshing(object sender, EventArgs e) {
                await _parent.InvokeUIAction(async () => {
                    // The pull spinner is cleared straight away. A disabled refresh view skips the
                    // reload.
                    _refreshView.IsRefreshing = false;
                    if (!_refreshView.IsEnabled) return;

                    await _parent.RefreshAsync();
                }, ProgressTypes.Delayed, false, false);
            }

            /// <summary>
            /// Called by the CollectionView for each group container. The tracking list is
            /// recreated if it has been cleared.
            /// </summary>
            MenuGroupView CreateMenuGroupContainer() {
                return (_menuGroupViews ?? (_menuGroupViews = new DisposableItems<MenuGroupView>()))
                    .Add(new MenuGroupView(ProcessMenuOption));
            }

            /// <summary>
            /// Fetches the groups and drops any with no options. It records each option's badge in
            /// FormBadgeManager, then replaces the bound collection. If another refresh or badge
            /// update holds the lock, it returns without doing anything.
            /// </summary>
            public async Task RefreshAll() {
                if (!await RefreshLock.TryLockAsync())
                    return;

                try {
                    var menuGroups = (await WebFormServicesManager.Instance.GetMenuGroups())
                        .Where(g => g.MenuOptions.Length > 0)
                        .ToArray();
                    // Keys ignore case, and a later option overwrites an earlier one. For example,
                    // "Orders" with badge 3 followed by "orders" with no badge leaves one entry
                    // with value 0. Options with a blank FormName add nothing.
                    var badges = new Dictionary<string, int>(StringComparer.CurrentCultureIgnoreCase);
                    foreach (var menuGroup in menuGroups) {
                        foreach (var menuOption in menuGroup.MenuOptions) {
                            if (!string.IsNullOrWhiteSpace(menuOption.FormName))
                                badges[menuOption.FormName] = menuOption.BadgeValue ?? 0;
                        }
                    }
                    FormBadgeManager.Instance.SetBadgeValues(badges);

                    // _menuGroups is the CollectionView's ItemsSource, so clearing and refilling
                    // it happens on the main thread.
                    await Helpers.InvokeOnMainThread(() => {
                        _menuGroups.Clear();
                        foreach (var menuGroup in menuGroups) {
                            _menuGroups.Add(menuGroup);
                        }
                    });
                } finally {
                    // The lock is released even when the web call throws, and the exception still
                    // reaches the caller.
                    RefreshLock.UnLock();
                }
            }
            /// <summary>
            /// Rewrites BadgeValue on every option that has a form name, using the values
            /// FormBadgeManager stores. Buttons subscribed to BadgeValueChanged then redraw their
            /// badges. Errors inside the loop are logged, not thrown.
            /// </summary>
            public async Task InvalidateBadgesAsync() {
                if (!await RefreshLock.TryLockAsync())
                    return;

                try {
                    if (_menuGroups == null) return;

                    await Helpers.InvokeOnMainThread(() => {
                        try {
                            foreach (var g in _menuGroups) {
                                foreach (var mo in g.MenuOptions) {
                                    if (!string.IsNullOrWhiteSpace(mo.FormName))
                                        mo.BadgeValue = FormBadgeManager.Instance.GetBadgeValue(mo.FormName);
                                }
                            }
                        } catch (Exception e) {
                            LogManager.Trace($"Error {nameof(InvalidateBadgesAsync)}: {e}", true);
                        }
                    });
                } finally {
                    RefreshLock.UnLock();
                }
            }

            /// <summary>
            /// FormName takes precedence over Handler, and an option with neither does nothing. A
            /// handler gets the null entity and the option's two handler arguments.
            /// </summary>
            async void ProcessMenuOption(ServerModels.MenuOption menuOption) {
                await _parent.InvokeUIAction(async () => {
                    if (!string.IsNullOrWhiteSpace(menuOption.FormName)) {
                        await FormManager.Instance.OpenFormByName(menuOption.FormName, false);
                    } else if (HandlerManager.HasHandler(menuOption.Handler)) {
                        await new HandlerManager().InvokeHandler(NullMiriTroEntity.Value, null, menuOption.Handler,
                            new string[] { menuOption.HandlerArgument, menuOption.HandlerArgument2 });
                    }
                }, ProgressTypes.Delayed, true, false);
            }

            public void Dispose() {
                // Returns when _disposer reports that this instance has already been disposed.
                if (!_disposer.Dispose(this)) return;

                RefreshLock.TryLock(); // inhibit further use of the widgets in this page

                Helpers.Release(ref _parent);

                Helpers.Release(ref _menuGroupViews);
                Helpers.ReleaseAll(ref _menuGroups);

                if (_collectionView != null) {
                    // ItemsSource is detached before the view is released, so the CollectionView
                    // drops its bound groups.
                    _collectionView.ItemsSource = null;
                    Helpers.Release(ref _collectionView);
                }

                if (_refreshView != null) {
                    // Unsubscribes the refresh handler so the released RefreshView no longer holds
                    // this object.
                    _refreshView.Refreshing -= OnRefreshView_Refreshing;
                    Helpers.Release(ref _refreshView);
                }

                Helpers.Release(ref RefreshLock);
            }
        }
        /// <summary>
        /// One group row: a bold title above a horizontal strip of option buttons. Its binding
        /// context is a MenuGroup from the CollectionView template. The inner option view inherits
        /// that context.
        /// </summary>
        class MenuGroupView : AccessibilityContainer<StackLayout> {
            Label _titleLabel;
            MenuOptionCollectionView _menuOptionCollectionView;

            public MenuGroupView(Action<ServerModels.MenuOption> onMenuOptionClicked) {
                BackgroundColor = ThemeManager.Current.FormBackgroundColor;

                ContentLayout.Orientation = StackOrientation.Vertical;
                ContentLayout.Padding = new Thickness(15, 2);

                AccessibilityManager.Accessibility(ContentLayout)?.Set()?.ControlType(AccessibleControlTypes.MenuGroup);

                _titleLabel = new Label {
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold
                };
                ContentLayout.Children.Add(_titleLabel);

                _menuOptionCollectionView = new MenuOptionCollectionView(onMenuOptionClicked);
                ContentLayout.Children.Add(_menuOptionCollectionView);

                ViewOrder.Add(ContentLayout, _menuOptionCollectionView).Commit();
            }

            protected override void OnBindingContextChanged() {
                base.OnBindingContextChanged();

                // After disposal the labels are released, so later binding changes are ignored.
                if (IsDisposed) return;

                var group = BindingContext as ServerModels.MenuGroup;
                _titleLabel.Text = group?.Name;
                // Without a group, the title is cleared and the container is hidden from
                // accessibility.
                if (group == null) {
                    AccessibilityManager.Accessibility(ContentLayout)?.Exclude();
                    return;
                }

                // The hint tells screen readers how many options the group holds; for example, 4
                // options gives "4" followed by the localized " menu items available".
                AccessibilityManager.Accessibility(ContentLayout)?.Set()
                    ?.Name(group.Name)
                    ?.Hint($"{group.MenuOptions.Length}" + LocalizationManager.t(" menu items available"));
            }

            protected override void OnDisposed() {
                Helpers.Release(ref _titleLabel);
                Helpers.Release(ref _menuOptionCollectionView);

                base.OnDisposed();
            }
        }
        class MenuOptionButton : MiriTroImageButton {
            Action<ServerModels.MenuOption> _onMenuOptionClicked;
            ServerModels.MenuOption _menuOption;

            /// <summary>
            /// The click callback comes from MenuGroupCollectionView.ProcessMenuOption, passed down
            /// through MenuGroupView and MenuOptionCollectionView.
            /// </summary>
            public MenuOptionButton(Action<ServerModels.MenuOption> onMenuOptionClicked) {
                _onMenuOptionClicked = onMenuOptionClicked;

                FontSize = 9;
                ImageSize = 32;
                TextColor = ThemeManager.Current.LanveRixBlue;
                FontAttributes = FontAttributes.Bold;
                TextWidth = 60;
                ImageBackgroundColor = ThemeManager.Current.PanelBackgroundColor;

                SetSinglePressed(OnMenuOptionButtonSinglePressed);
                AccessibilityManager.Accessibility(this)?.Set()?.ControlType(AccessibleControlTypes.MenuItem);
            }

            protected override void OnBindingContextChanged() {
                base.OnBindingContextChanged();

                if (IsDisposed) return;

                // The handler is detached from the previous option before switching, so a reused
                // button no longer reacts to badge changes of the option it used to show.
                if (_menuOption != null)
                    _menuOption.BadgeValueChanged -= OnBadgeValueChanged;

                _menuOption = (ServerModels.MenuOption)BindingContext;
                if (_menuOption == null) {
                    Text = "";
                    ImageSource = null;
                    ToolTipText = "";
                } else {
                    _menuOption.BadgeValueChanged += OnBadgeValueChanged;

                    Text = _menuOption?.Name;
                    // A named image is preferred, and the option's inline image data is used only
                    // when ImageName is blank.
                    ImageSource = string.IsNullOrWhiteSpace(_menuOption.ImageName)
                        ? Converters.GetImageSource(_menuOption.ImageData)
                        : MiriTroImageSource.ForImage(_menuOption.ImageName);
                    // Gives the button's position in its group. For example, the third of five
                    // options reads "3 of 5". This relies on each option's MenuGroup pointing back
                    // to the group that lists it.
                    ToolTipText = Helpers.ConcatNonWhiteSpaceStrings(" ",
                        $"{Array.IndexOf(_menuOption.MenuGroup.MenuOptions, _menuOption) + 1}",
                        LocalizationManager.t("of"),
                        $"{_menuOption.MenuGroup.MenuOptions.Length}");
                }

                RefreshBadgeValue();
            }

            void OnBadgeValueChanged(object sender, EventArgs e) {
                RefreshBadgeValue();
            }
            /// <summary>
            /// A missing, zero or negative badge gives an empty string; a value of 7 gives "7".
            /// </summary>
            void RefreshBadgeValue() {
                int badgeValue = _menuOption?.BadgeValue ?? 0;
                BadgeValue = badgeValue > 0 ? badgeValue.ToString() : "";
            }

            void OnMenuOptionButtonSinglePressed(object sender) {
                // Passes whatever option is bound, which is null if the binding context was
                // cleared.
                _onMenuOptionClicked?.Invoke(_menuOption);
            }

            protected override void OnDisposed() {
                Helpers.Release(ref _onMenuOptionClicked);

                if (_menuOption != null) {
                    _menuOption.BadgeValueChanged -= OnBadgeValueChanged;
                    Helpers.Release(ref _menuOption);
                }

                base.OnDisposed();
            }
        }
        /// <summary>
        /// The horizontal scroller of one group. A bindable StackLayout creates a MenuOptionButton
        /// per option and tracks each one for disposal.
        /// </summary>
        class MenuOptionCollectionView : AccessibilityContainer<ScrollView>, IDisposable {
            StackLayout _content;
            Action<ServerModels.MenuOption> _onMenuOptionClicked;
            readonly DisposableItems<MenuOptionButton> _menuOptionViews = new DisposableItems<MenuOptionButton>();

            public MenuOptionCollectionView(Action<ServerModels.MenuOption> onMenuOptionClicked) {
                _onMenuOptionClicked = onMenuOptionClicked;

                _content = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 5
                };

                ContentLayout.Orientation = ScrollOrientation.Horizontal;
                ContentLayout.Padding = new Thickness(10, 3);
                ContentLayout.HorizontalScrollBarVisibility = ScrollBarVisibility.Never;
                ContentLayout.Content = _content;

                BindableLayout.SetItemTemplate(_content, new DataTemplate(CreateMenuOptionButton));
            }

            protected override void OnBindingContextChanged() {
                base.OnBindingContextChanged();

                if (IsDisposed) return;

                // The options come from the inherited group context. A context that is not a
                // MenuGroup sets a null source, which removes the buttons.
                BindableLayout.SetItemsSource(_content, (BindingContext as ServerModels.MenuGroup)?.MenuOptions);
            }

            MenuOptionButton CreateMenuOptionButton() {
                return _menuOptionViews.Add(new MenuOptionButton(_onMenuOptionClicked));
            }

            protected override void OnDisposed() {
                if (_content != null) {
                    // The template is detached before the tracked buttons are disposed, so the
                    // layout stops creating new ones.
                    BindableLayout.SetItemTemplate(_content, null);
                    _content = null;
                }
                _menuOptionViews.Dispose();
                _onMenuOptionClicked = null;
            }
        }
    }
}

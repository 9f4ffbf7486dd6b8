/*
 * Builds the settings screen as a scrolling list of category headers and tappable rows, produced
 * lazily by an iterator and added to one StackLayout. Toggle rows flip a BoolSetting and mirror it
 * on an input-transparent switch, and action rows run an async callback through
 * Helpers.InvokeUIAction. Every created view is registered in a DisposableItems list, which is
 * released when the page is disposed or replaced. Tapping certain headers five times in quick
 * succession unlocks hidden actions: developer mode, a test form, or an animated logo page.
 * Turning developer mode on or off rebuilds the page by pushing a new instance and removing the
 * current one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.Managers.Caching;
using MiriTro.Enumerations;
using MiriTro.UI.Navigation;
using MiriTro.UI.Objects;
using MiriTro.Utilities;
using Xamarin.Forms;
using static MiriTro.Managers.AccessibilityManager;

namespace MiriTro.UI.Pages
{
    public class SettingsPage : MiriTroPage
    {
        #region Private Members

        /// <summary>
        /// Hidden actions that a category header can trigger after repeated taps;
        /// CreateSettingViews decides which header carries which action.
        /// </summary>
        private enum ExtraActions
        {
            DeveloperMode,
            LanveRixLogo,
            TestPage
        }

        /// <summary>
        /// Non-interactive section title framed by one-pixel lines in the category colour; taps
        /// only matter when AddExtraTapGesture attaches an extra action to it.
        /// </summary>
        private class CategoryHeader : MiriTroGesturesContentView
        {
            #region Constructors

            public CategoryHeader(string title)
            {
                var label = new Label
                {
                    Text = title,
                    Margin = new Thickness(10, 4),
                    FontSize = 15,
                    FontAttributes = FontAttributes.Bold
                };

                var main = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    BackgroundColor = ThemeManager.Current.FormBackgroundColor,
                    Children =
                    {
                        new BoxView
                        {
                            BackgroundColor = ThemeManager.Current.SettingCategoryBackgroundColor,
                            HeightRequest = 1
                        },
                        label,
                        new BoxView
                        {
                            BackgroundColor = ThemeManager.Current.SettingCategoryBackgroundColor,
                            HeightRequest = 1
                        }
                    }
                };

                Content = main;

                // Announced to accessibility services as a label named by the title, whereas rows
                // are announced as buttons.
                this
                    .Accessibility()
                        .Set()
                            .Name(label.Text)
                            .ControlType(AccessibleControlTypes.Label);
            }

            #endregion
        }


        /// <summary>
        /// Row with no trailing control whose press runs the supplied callback; it passes null as
        /// the setting control, so SettingRow adds nothing to the right of the title.
        /// </summary>
        private class ActionRow : SettingRow
        {
            #region Private Members

            private readonly Func<Task> _action;

            #endregion

            #region Constructors

            public ActionRow(IMiriTroPage page, string title, string longDescription, Func<Task> action) : base(page, title, longDescription, null)
            {
                _action = action;
            }

            #endregion


            #region Base Overrides

            protected override async Task OnRowPressed()
            {
                // A null action is allowed and makes the row do nothing when pressed.
                if (_action != null)
                {
                    await _action();
                }
            }

            #endregion
        }


        /// <summary>
        /// Row for a boolean setting, with a switch on the right that only displays the current
        /// value.
        /// </summary>
        private class BoolSettingRow : SettingRow
        {
            #region Private Members

            private readonly BoolSetting _setting;
            private readonly MiriTroSwitch _switch;

            #endregion

            #region Constructors

            /// <summary>
            /// Creates the switch first so that the same instance is both handed to the base layout
            /// and kept in _switch by the private constructor.
            /// </summary>
            public BoolSettingRow(IMiriTroPage page, string title, string longDescription, BoolSetting setting) : this(page, title, longDescription, setting, CreateSettingControl(setting))
            {
            }

            public BoolSettingRow(IMiriTroPage page, string title, BoolSetting setting) : this(page, title, null, setting)
            {
            }

            private BoolSettingRow(IMiriTroPage page, string title, string longDescription, BoolSetting setting, MiriTroSwitch miriTroSwitch) : base(page, title, longDescription, miriTroSwitch)
            {
                _switch = miriTroSwitch;
                _setting = setting;

                // Sets the initial ON/OFF accessible value; OnRowPressed refreshes it after each
                // toggle.
                UpdateAccessibility();
            }

            #endregion

            #region Private Methods

            private void UpdateAccessibility()
            {
                this.Accessibility()
                    .Set()
                        .Value(_setting.Value ? LocalizationManager.t("ON") : LocalizationManager.t("OFF"));
            }

            #endregion

            #region Static Methods

            /// <summary>
            /// InputTransparent lets touches fall through to the row, so every toggle goes through
            /// OnRowPressed and the setting and the switch stay in step.
            /// </summary>
            private static MiriTroSwitch CreateSettingControl(BoolSetting setting)
            {
                return new MiriTroSwitch
                {
                    HorizontalOptions = LayoutOptions.End,
                    IsToggled = setting.Value,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 30,
                    HeightRequest = 25,
                    InputTransparent = true
                };
            }

            #endregion

            #region Base Overrides

            protected override Task OnRowPressed()
            {
                // Writes the setting first and then reads it back into the switch, so the switch
                // shows whatever value the setting ends up holding.
                _setting.Value = !_setting.Value;
                _switch.IsToggled = _setting.Value;

                UpdateAccessibility();

                return Task.CompletedTask;
            }

            #endregion
        }


        /// <summary>
        /// Base layout for a settings row: title on the left, optional control on the right,
        /// optional grey description underneath, and a press handler that subclasses supply through
        /// OnRowPressed.
        /// </summary>
        private abstract class SettingRow : MiriTroGesturesContentView
        {
            #region Constructors

            public SettingRow(IMiriTroPage page, string title, string longDescription, View settingControl)
            {
                _page = page;

                var titleRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding =  new Thickness(0, 0, 10, 0),
                    Children =
                    {
                        new Label
                            {
                                Text = title,
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                VerticalTextAlignment = TextAlignment.Center
                            }
                        }
                };

                // ActionRow passes null here, which leaves only the title label in the row.
                if (settingControl != null)
                {
                    titleRow.Children.Add(settingControl);
                }

                var res  = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(10),
                    Children =
                    {
                        titleRow
                    }
                };

                // A null, empty or whitespace-only description adds no second line.
                if (!string.IsNullOrWhiteSpace(longDescription))
                {
                    res.Children.Add(CreateLongDescriptionLabel(longDescription));
                }

                Content = res;

                // Binds to the OnRowPressed(object) overload below, which wraps the subclass's
                // Task-returning OnRowPressed.
                SetSinglePressed(OnRowPressed);

                this
                    .Accessibility()
                        .Set()
                            .ControlType(AccessibleControlTypes.Button)
                            .Name(title)
                            .Hint(longDescription);
            }

            #endregion

            #region Private Members

            /// <summary>
            /// Page handed to Helpers.InvokeUIAction on each press.
            /// </summary>
            private readonly IMiriTroPage _page;


            protected abstract Task OnRowPressed();

            #endregion

            #region Static Methods

            /// <summary>
            /// Press callback that runs the abstract OnRowPressed through Helpers.InvokeUIAction
            /// with a delayed progress indicator.
            /// </summary>
            private async void OnRowPressed(object obj)
            {
                await Helpers.InvokeUIAction(_page, OnRowPressed, ProgressTypes.Delayed, false, false);
            }

            private static Label CreateLongDescriptionLabel(string longDescription)
            {
                return new Label
                {
                    Text = longDescription,
                    TextColor = Color.Gray,
                    Margin = new Thickness(0, 0, 25, 0)
                };
            }

            #endregion
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Private, so instances come only from Show; it builds the rows immediately and then
        /// listens for developer mode changes so it can rebuild.
        /// </summary>
        private SettingsPage()
        {
            Title = LocalizationManager.t("Settings");

            LoadOptions();

            // The setting lives outside this page, so DisposeContent must remove this
            // subscription.
            SettingsManager.IsDeveloperMode.OnValueChanged += IsDeveloperMode_OnValueChanged;
        }

        #endregion



        #region Event Handlers

        /// <summary>
        /// CreateSettingViews reads the developer flag only once per build, so a change rebuilds
        /// the page: a new SettingsPage is pushed first, then this one is removed.
        /// </summary>
        private async void  IsDeveloperMode_OnValueChanged(object sender, EventArgs e)
        {
            try
            {
                await Show();

                // When the page cannot be removed from navigation, its subscription and rows are
                // released here instead, so it stops reacting to the setting.
                if (!NavigationHelper.RemovePage(this))
                {
                    DisposeContent();
                }
            }
            catch
            {
                // ignored
            }
        }


        /// <summary>
        /// Counts taps on a header and runs its extra action on the fifth tap in a row. Example:
        /// taps at 0s, 1s, 1.5s, 2s and 3s on the same header give counts 1 to 5, with toasts
        /// "2...", "1..." and "0..." on the third, fourth and fifth; a gap of more than two
        /// seconds, or a tap on another header, restarts the count at 1.
        /// </summary>
        private async void TapGesture_Tapped(ExtraActions extraAction)
        {
            // Developer mode cannot be unlocked twice; once it is on, taps on the General Settings
            // header are ignored.
            if (extraAction == ExtraActions.DeveloperMode && SettingsManager.IsDeveloperMode.Value)
            {
                return;
            }

            if (_lastExtraActionTapped != extraAction)
            {
                _lastExtraActionTapped = extraAction;

                _tapCount = 0;
            }

            if (DateTime.Now - _lastTappedTime > MIN_TAP_INTERVAL)
            {
                _tapCount = 0;
            }

            _lastTappedTime = DateTime.Now;

            _tapCount++;

            var toastNotification = DependencyService.Get<IToastNotification>();

            // With 5 taps required and a threshold of 2, this holds from the third tap onward.
            if (TAP_COUNT_REQUIRED - _tapCount <= TAP_COUNT_NOTIFICATION)
            {
                toastNotification?.Show($"{TAP_COUNT_REQUIRED - _tapCount}...", 1000);
            }

            if (_tapCount == TAP_COUNT_REQUIRED)
            {
                // Clears all tap state so the next sequence, on any header, starts from zero.
                _lastTappedTime = DateTime.MinValue;
                _tapCount = 0;
                _lastExtraActionTapped = null;

                switch (extraAction)
                {
                    case ExtraActions.DeveloperMode:
                        // Setting the value makes IsDeveloperMode_OnValueChanged push a fresh page
                        // that lists the Developer section and remove this one.
                        SettingsManager.IsDeveloperMode.Value = true;

                        toastNotification?.Show("You a now a developer", 2500);

                        break;
                    case ExtraActions.TestPage:
                        await FormManager.Instance.OpenFormByName("TEST", false);

                        break;
                    case ExtraActions.LanveRixLogo:
                        await NavigationHelper.PushPageAsync(new ExtraPage());

                        break;
                }
            }
        }

        #endregion

        #region Base Overrides

        public override bool ShowHomeMenuOption { get; } = true;

        #endregion

        /// <summary>
        /// Holds every header and row the page builds; DisposeContent releases it.
        /// </summary>
        private DisposableItems _items = new DisposableItems();

        #region Private Methods

        /// <summary>
        /// Builds a fresh ScrollView of all rows and replaces the page content. It runs again after
        /// the caches are cleared so the Clear Cache title shows the recomputed size. On any
        /// exception the error is logged and the previous content stays.
        /// </summary>
        private void LoadOptions()
        {
            try
            {
                var children = new StackLayout
                {
                    Orientation = StackOrientation.Vertical
                };

                // The iterator runs here, so each row, and the cache size in its title, is created
                // at this point rather than when CreateSettingViews is called.
                foreach (var view in CreateSettingViews())
                {
                    children.Children.Add(view);
                }

                SetProgressContent(
                    new ScrollView
                    {
                        Content = children
                    }
                    );
            }
            catch (Exception ex)
            {
                LogManager.Error(ex, "Failed to load settings");
            }
        }


        /// <summary>
        /// Yields the page's views in display order; the update, password, hardware and developer
        /// entries appear only when their conditions hold at build time.
        /// </summary>
        private IEnumerable<View> CreateSettingViews()
        {
            // The General Settings header also serves as the hidden trigger for developer mode.
            yield return CreateSettingCategory(LocalizationManager.t("General Settings"), ExtraActions.DeveloperMode);

            yield return CreateBoolSettingRow(LocalizationManager.t("Wifi Only"), LocalizationManager.t("Disables network access on non Wifi connections (will open last downloaded instance of a form if available)"), SettingsManager.WifiOnly);
            yield return CreateBoolSettingRow(LocalizationManager.t("Auto Focus"), LocalizationManager.t("Enables auto text box focusing for the forms that supports it (useful for barcode scanners or physical keyboards)"), SettingsManager.AutoFocus);

            // The title shows the cache size in megabytes with two decimals; for example, 12.5 is
            // shown as 12.50MB.
            yield return CreateActionRow(string.Format(LocalizationManager.t("Clear Cache ({0:0.00}MB)"), GetTotalCacheSize()), LocalizationManager.t("Click here to clear the caches (forms, images, languages and errors)"), async () =>
            {
                await ClearCacheAsync();
            });

            yield return CreateSettingCategory(LocalizationManager.t("Information"), ExtraActions.LanveRixLogo);
            yield return CreateActionRow(LocalizationManager.t("Version History"), ShowVersionHistory);

            // This result decides whether the update row exists at all.
            if (DependencyService.Get<IVersionInfoService>().CanPerformUpdate())
            {
                yield return CreateActionRow(LocalizationManager.t("Check for update"), CheckForUpdate);
            }

            yield return CreateActionRow(LocalizationManager.t("About"), ShowAbout);

            if (CanChangePassword)
            {
                yield return CreateSettingCategory(LocalizationManager.t("Security"));
                yield return CreateActionRow(LocalizationManager.t("Change Password"), ChangePassword);
            }

            foreach (var view in CreateHardwareSettings())
            {
                yield return view;
            }

            // Read once per build; IsDeveloperMode_OnValueChanged rebuilds the page when the value
            // changes.
            if (SettingsManager.IsDeveloperMode.Value)
            {
                yield return CreateSettingCategory("Developer", ExtraActions.TestPage);
                // Switching this off here fires the change handler, which pushes a page without
                // the Developer section.
                yield return CreateBoolSettingRow("Developer Mode", SettingsManager.IsDeveloperMode);
                yield return CreateBoolSettingRow("Highlight Labels", SettingsManager.DeveloperShowLabels);
                yield return CreateBoolSettingRow("Highlight Grid Cells", SettingsManager.DeveloperShowGridCells);
            }
        }


        /// <summary>
        /// True only when the active server allows password changes and the server features report
        /// support for it.
        /// </summary>
        private bool CanChangePassword
        {
            get
            {
                return ServersManager.Instance.CanChangePassword(SessionManager.Instance.ActiveServer) && ServerFeaturesManager.CHANGE_PASSWORD.Supports();
            }
        }


        /// <summary>
        /// Adds a Hardware section only when the device service reports the brand checked below; if
        /// no device service is registered, nothing is added.
        /// </summary>
        private IEnumerable<View> CreateHardwareSettings()
        {
            var device = DependencyService.Get<IDevice>();

            if (device?.Brand == "Zebra")
            {
                yield return CreateSettingCategory(LocalizationManager.t("Hardware"));
                yield return CreateBoolSettingRow(LocalizationManager.t("Disable Zebra Native Reader"), LocalizationManager.t("Disables the native barcode & RFID reader for Zebra devices (useful if DataWedge is a requirement)."), SettingsManager.DisableZebraNativeReader);
            }
        }


        /// <summary>
        /// Creates a header, wires its optional hidden action and registers the header for
        /// disposal; with no extra action, its tap handler does nothing.
        /// </summary>
        private CategoryHeader CreateSettingCategory(string title, ExtraActions? extraAction = null)
        {
            var res = new CategoryHeader(title);

            AddExtraTapGesture(res, extraAction);

            _items.Add(res);

            return res;
        }


        /// <summary>
        /// Shorthand for an action row with no description line.
        /// </summary>
        private ActionRow CreateActionRow(string title, Func<Task> action)
        {
            return _items.Add(CreateActionRow(title, null, action));
        }

        private ActionRow CreateActionRow(string title, string longDescription, Func<Task> action)
        {
            return _items.Add(new ActionRow(this, title, longDescription, action));
        }


        private BoolSettingRow CreateBoolSettingRow(string title, string longDescription, BoolSetting setting)
        {
            return _items.Add(new BoolSettingRow(this, title, longDescription, setting));
        }

        private BoolSettingRow CreateBoolSettingRow(string title, BoolSetting setting)
        {
            return _items.Add(new BoolSettingRow(this, title, setting));
        }

        /// <summary>
        /// Returns the cache size in megabytes. When an IBitmapService is registered, its total
        /// disk size is used on its own; otherwise the offline, localization and log cache sizes
        /// are summed, because + binds tighter than ??. Example: 5,242,880 / 1,048,576 = 5.0.
        /// </summary>
        private double GetTotalCacheSize()
        {
            var service = DependencyService.Get<IBitmapService>();

            var cacheSize = service?.GetTotalDiskSize() ?? OfflineCacheManager.Instance.GetCacheSize() + LocalizationManager.GetCacheSize() + LogManager.GetCacheSize();
            return cacheSize / (1024.0 * 1024.0);
        }


        /// <summary>
        /// Clears all cache types only after the user confirms, then rebuilds the list so the Clear
        /// Cache title shows the new size.
        /// </summary>
        private async Task ClearCacheAsync()
        {
            var confirm = await AlertManager.DisplayAlert(LocalizationManager.t("Clear Cache?"), LocalizationManager.t("Do you want to clear the caches (form, images, languages and errors)?"), LocalizationManager.t("Yes"), LocalizationManager.t("No"));

            if (confirm)
            {
                await ClearCacheManager.ClearCacheAsync(ClearCacheManager.CacheTypes.All);

                LoadOptions();
            }
        }

        private Task ShowAbout()
        {
            return VersionManager.ShowAbout();
        }


        private Task CheckForUpdate()
        {
            return VersionManager.CheckForUpdate(true);
        }


        private Task ShowVersionHistory()
        {
            return VersionManager.ShowAllChanges();
        }


        private async Task ChangePassword()
        {
            // The change-password page receives a callback that closes the top form through
            // FormManager.
            await NavigationHelper.PushPageAsync(new ChangePasswordPage(async () => await FormManager.Instance.CloseTopAsync()));
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Releases this page's subscription and rows before the base disposal runs.
        /// </summary>
        protected override void OnDisposed()
        {
            DisposeContent();

            base.OnDisposed();
        }


        /// <summary>
        /// Shared by OnDisposed and by the developer-mode rebuild when the page cannot be removed.
        /// </summary>
        private void DisposeContent()
        {
            SettingsManager.IsDeveloperMode.OnValueChanged -= IsDeveloperMode_OnValueChanged;

            Helpers.Release(ref _items);
        }

        /// <summary>
        /// Attaches a single-press handler to a header; the action is posted to the main thread,
        /// and exceptions from the call are swallowed so a header tap does not bring down the page.
        /// </summary>
        private void AddExtraTapGesture(MiriTroGesturesContentView view, ExtraActions? extraAction)
        {
            view.SetSinglePressed(o =>
            {
                if (extraAction.HasValue)
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            TapGesture_Tapped(extraAction.Value);
                        }
                        catch
                        {
                            // ignored
                        }
                    });
                }
            });
        }

        #endregion
        /// <summary>
        /// The only way to open the page: it pushes a new instance onto the navigation stack.
        /// </summary>
        public static async Task Show()
        {
            await NavigationHelper.PushPageAsync(new SettingsPage());
        }

        /// <summary>
        /// Number of taps so far on _lastExtraActionTapped in the current sequence.
        /// </summary>
        private int _tapCount;
        private ExtraActions? _lastExtraActionTapped;

        /// <summary>
        /// Taps needed to trigger an extra action; countdown toasts start once
        /// TAP_COUNT_NOTIFICATION or fewer taps remain.
        /// </summary>
        private const int TAP_COUNT_REQUIRED = 5;
        private const int TAP_COUNT_NOTIFICATION = 2;

        /// <summary>
        /// DateTime.MinValue makes the first tap always exceed MIN_TAP_INTERVAL, so the count
        /// starts fresh.
        /// </summary>
        private DateTime _lastTappedTime = DateTime.MinValue;
        /// <summary>
        /// Longest gap allowed between taps before the count restarts.
        /// </summary>
        private readonly TimeSpan MIN_TAP_INTERVAL = TimeSpan.FromSeconds(2);


        /// <summary>
        /// Animated page opened from the Information header: stars drift right to left behind a
        /// pulsing logo that spins when tapped. Star movement runs on a background loop that posts
        /// each frame to the main thread; _stop, set when the page disappears, ends both that loop
        /// and the logo animation.
        /// </summary>
        private class ExtraPage : MiriTroPage
        {
            #region Private Members

            private AbsoluteLayout _mainLayout;
            /// <summary>
            /// Set to true in OnDisappearing and checked by every loop and animation step; nothing
            /// sets it back to false.
            /// </summary>
            private bool _stop;
            /// <summary>
            /// Lets OnTapped ignore a tap that arrives during a spin.
            /// </summary>
            private bool _logoAnimating;

            private List<Star> _stars;
            private Random _random;

            private Image _logo;
            /// <summary>
            /// Flips on each tap to alternate clockwise and anticlockwise spins.
            /// </summary>
            private bool _logoDirection;

            private const double STAR_SIZE = 1.5;
            private const int STAR_COUNT = 50;

            /// <summary>
            /// Range for star speeds; MIN_SPEED is also the pause between logo pulses.
            /// </summary>
            private const int MIN_SPEED = 1000;
            private const int MAX_SPEED = 2000;

            private readonly Color BACK_COLOR;
            private readonly Color STAR_COLOR;

            /// <summary>
            /// A star's view and its speed, which is roughly the time in milliseconds it takes to
            /// cross the page width (see MoveStars).
            /// </summary>
            private class Star
            {
                public BoxView View;
                public int Speed;
            }

            #endregion

            #region Base Overrides

            public override bool ShowServerConnection => false;
            public override bool ShowSettingsMenuOption => false;

            #endregion

            #region Constructors

            public ExtraPage()
            {
                _stars = new List<Star>();
                _random = new Random();

                BACK_COLOR = Color.Black;
                STAR_COLOR = Color.White;

                Title = "LanveRix";
                BackgroundColor = BACK_COLOR;

                Content = _mainLayout = new AbsoluteLayout();
            }

            #endregion

            #region Event Handlers

            /// <summary>
            /// Builds the scene when the page appears; AddStar reads the page's Width and Height to
            /// place each star.
            /// </summary>
            protected override void OnAppearing()
            {
                base.OnAppearing();

                try
                {
                    InitStars();
                    AddLogo();
                    MoveStars();
                }
                catch
                {
                    // ignored
                }
            }

            /// <summary>
            /// Starts a background loop that moves every star left once per frame and then sleeps
            /// 16 ms, about 60 frames a second. Each frame shifts a star by Width*16/Speed, so it
            /// crosses the page in about Speed milliseconds; on a page 400 wide, a star with speed
            /// 1000 moves 6.4, truncated to 6, per frame.
            /// </summary>
            private void MoveStars()
            {
                var threading = DependencyService.Get<IThreading>();

                threading.Start(() =>
                {
                    try
                    {
                        while (!_stop)
                        {
                            Helpers.SafeBeginInvokeOnMainThread(() =>
                            {
                                foreach (var star in _stars)
                                {
                                    if (_stop) return;

                                    var newX = (int)(star.View.TranslationX - Width * 16 / star.Speed);

                                    // A star that reaches the left margin wraps to the right edge
                                    // at a new random height.
                                    if (newX < 5)
                                    {
                                        star.View.TranslationX = Width - 5;
                                        star.View.TranslationY = _random.Next(5, (int)Height - 10);
                                    }
                                    else
                                    {
                                        star.View.TranslationX = newX;
                                    }
                                }
                            });

                            // Checked after posting a frame so the loop ends without sleeping
                            // again once the page has disappeared.
                            if (_stop) return;

                            threading.Sleep(16);
                        }
                    }
                    catch
                    {
                        // ignored
                    }
                });
            }

            /// <summary>
            /// Centres a 250 by 250 logo: the proportional position .5, .5 places it in the middle,
            /// while width and height stay absolute. Once added, the logo starts its pulse
            /// animation.
            /// </summary>
            private void AddLogo()
            {
                _logo = new Image();
                AbsoluteLayout.SetLayoutBounds(_logo, new Rectangle(.5, .5, 250, 250));
                AbsoluteLayout.SetLayoutFlags(_logo, AbsoluteLayoutFlags.PositionProportional);

                _logo.Source = Converters.GetFileImageSourceFromString("big_icon.png");

                _mainLayout.Children.Add(_logo);

                var tapRecognizer = new TapGestureRecognizer
                {
                    Command = new Command(OnTapped)
                };

                _logo.GestureRecognizers.Add(tapRecognizer);

                AnimateLogo();
            }

            /// <summary>
            /// Setting _stop ends MoveStars and AnimateLogo at their next check; running animations
            /// on the logo and stars are cancelled.
            /// </summary>
            protected override void OnDisappearing()
            {
                _stop = true;

                this._logo?.CancelAnimations();

                foreach (var btn in _stars)
                {
                    btn.View.CancelAnimations();
                }

                base.OnDisappearing();
            }

            /// <summary>
            /// Releases the layout, star list, random generator and logo.
            /// </summary>
            protected override void OnDisposed()
            {
                Helpers.Release(ref _mainLayout);
                Helpers.Release(ref _stars);
                Helpers.Release(ref _random);
                Helpers.Release(ref _logo);

                base.OnDisposed();
            }

            #endregion

            #region Private Methods

            /// <summary>
            /// Spins the logo one full turn, alternating direction on each tap. The lock makes the
            /// check and the set of _logoAnimating one step, so overlapping taps start only one
            /// spin.
            /// </summary>
            private async void OnTapped()
            {
                if (_stop) return;

                lock (this)
                {
                    if (_logoAnimating) return;

                    _logoAnimating = true;
                }

                _logoDirection = !_logoDirection;

                await _logo.RotateTo(_logoDirection ? 360 : -360, 1000, Easing.BounceOut);
                // RotateTo targets an absolute angle, so resetting to 0 lets the next spin turn a
                // full 360 degrees again.
                _logo.Rotation = 0;

                _logoAnimating = false;
            }

            /// <summary>
            /// Pulses the logo until _stop is set: up to scale 1.1 in 500 ms, back to 1 in 500 ms,
            /// then a 1000 ms pause, about two seconds per cycle.
            /// </summary>
            private async void AnimateLogo()
            {
                while (true)
                {
                    if (_stop) return;

                    await _logo.ScaleTo(1.1, 500, Easing.SpringIn);

                    if (_stop) return;

                    await _logo.ScaleTo(1, 500, Easing.SpringOut);

                    if (_stop) return;

                    await Task.Delay(MIN_SPEED);
                }
            }

            private void InitStars()
            {
                for (var i = 0; i < STAR_COUNT; i++)
                {
                    AddStar();
                }
            }

            /// <summary>
            /// Creates one star with a random speed in [1000, 2000) and a random start position
            /// within a 5-unit margin. Slower stars are darker: the value is
            /// (speed-1000)/2000*0.8+0.3, so speed 1500 gives 0.25*0.8+0.3 = 0.5, and the white
            /// star colour loses that much luminosity.
            /// </summary>
            private void AddStar()
            {
                var speed = _random.Next(MIN_SPEED, MAX_SPEED);
                var opacity = (speed - MIN_SPEED) / (double)MAX_SPEED;
                opacity = opacity * 0.8 + 0.3;

                var star = new Star
                {
                    View = new BoxView
                    {
                        BackgroundColor = STAR_COLOR.AddLuminosity(-opacity)
                    },

                    Speed = speed
                };

                var x = _random.Next(5, (int)Width - 10);
                var y = _random.Next(5, (int)Height - 10);

                // Bounds sit at the origin with size 1.5; the visible position comes only from
                // TranslationX and TranslationY.
                AbsoluteLayout.SetLayoutBounds(star.View, new Rectangle(0, 0, STAR_SIZE, STAR_SIZE));
                AbsoluteLayout.SetLayoutFlags(star.View, AbsoluteLayoutFlags.PositionProportional);

                star.View.TranslationX = x;
                star.View.TranslationY = y;

                _stars.Add(star);
                _mainLayout.Children.Add(star.View);
            }

            #endregion
        }
    }
}

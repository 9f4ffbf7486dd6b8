/*
 * Shows a horizontal, scrollable strip of tab buttons and shows only the content view of the
 * selected tab. Each tab is a TabInfo model bound to a TabButton; the model carries text, image,
 * index, width, active flag and an optional row-count badge. A tap reaches OnSelectionChanged,
 * then SelectedTab, then SwitchTab. SwitchTab marks the active button, scrolls it into view,
 * awaits OnTabSwitchingAsync, toggles visibility and z-order of the tab contents, then calls
 * OnTabSwitched. Size changes recompute a shared button width so that about six tabs fit across
 * the strip before it scrolls.
 */
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.Services;
using MiriTro.UI.Objects;
using MiriTro.Utilities;
using MiriTro.XCT;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MiriTro.UI.Navigation
{
    public class MiriTroTabBarSwitcher : ContentView, IDisposable
    {
        #region Private
        /// <summary>
        /// One tab: an icon above a bold title, an optional badge over the icon, and a border drawn
        /// by the background of an outer grid that shows through its padding.
        /// </summary>
        private class TabButton : MiriTroGesturesContentView
        {
            //***************************************************************************************
            #region Bindable Properties
            public static readonly BindableProperty ActiveProperty = BindableProperty.Create(nameof(Active), typeof(bool), typeof(TabButton), false, BindingMode.OneWay);
            /// <summary>
            /// Holds the badge text: null or blank hides the badge, "-" shows a placeholder, and
            /// digits give the row count read by accessibility.
            /// </summary>
            public static readonly BindableProperty BadgeValueProperty = BindableProperty.Create(nameof(BadgeValue), typeof(string), typeof(TabButton), default(string), BindingMode.OneWay);
            #endregion
            //*******************************************************************
            #region Members
            private Label _titleLabel;
            private ContentView _selectionView;
            /// <summary>
            /// Three columns with the middle one as wide as the switcher's HeightRequest (45 unless
            /// changed); the image sits in that middle cell and the title spans all three columns
            /// below it.
            /// </summary>
            private Grid _iconContainer;
            private Label _badgeValue;
            private Grid _badgeValueContainer;
            private Grid _borderGrid;
            /// <summary>
            /// Owning switcher, used to report taps and read TabCount.
            /// </summary>
            private MiriTroTabBarSwitcher _tabBarSwitcher;
            private Image _image;
            #endregion
            //*******************************************************************
            #region Properties 
            public TabInfo Model => BindingContext as TabInfo;
            #endregion
            //***************************************************************************************
            public TabButton(MiriTroTabBarSwitcher tabBarSwitcher)
            {
                _tabBarSwitcher = tabBarSwitcher;

                //Controls
                _iconContainer = new Grid
                {
                    Margin = new Thickness(2.5, 5),

                    RowSpacing = 2,

                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = new GridLength(tabBarSwitcher.HeightRequest) },
                        new ColumnDefinition { Width = GridLength.Star },
                    },

                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Star },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };

                _image = new Image();
                _iconContainer.Children.Add(_image, 1, 2, 0, 1);

                _titleLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold,

                    FontSize = 9,
                    LineBreakMode = LineBreakMode.TailTruncation,
                };
                _iconContainer.Children.Add(_titleLabel, 0, 3, 1, 2);

                _selectionView = new ContentView
                {
                    Content = _iconContainer
                };

                // This grid's blue background is visible only through its padding, which is how
                // the 1-unit tab borders are drawn.
                _borderGrid = new Grid
                {
                    Children = { _selectionView },
                    BackgroundColor = ThemeManager.Current.LanveRixBlue
                };

                Content = _borderGrid;

                //Behavior
                SetSinglePressed(OnSinglePressed);
            
                //Accessibility
                this.Accessibility()?.Set()?.ControlType(AccessibleControlTypes.Tab);

                //Bindings
                this.SetBinding(BadgeValueProperty, nameof(Model.BadgeValue));
                this.SetBinding(ActiveProperty, nameof(Model.Active));
                // Binding WidthRequest to Model.Width lets OnSizeChanged resize every button just
                // by setting the models.
                this.SetBinding(WidthRequestProperty, nameof(Model.Width));
            }
            //*******************************************************************
            #region Events
            private void OnSinglePressed(object obj)
            {
                // Taps are ignored until a TabInfo is bound.
                if (BindingContext is TabInfo tabInfo)
                    _tabBarSwitcher.OnSelectionChanged(tabInfo);
            }
            #endregion
            //***************************************************************************************
            #region Public Props
            public bool Active
            {
                get { return (bool)GetValue(ActiveProperty); }
                set { SetValue(ActiveProperty, value); }
            }

            public string BadgeValue
            {
                get { return (string)GetValue(BadgeValueProperty); }
                set { SetValue(BadgeValueProperty, value); }
            }
            #endregion
            //***************************************************************************************
            protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                base.OnPropertyChanged(propertyName);

                if(propertyName == nameof(BadgeValue))
                {
                    // Badge changes refresh at once, including the accessibility hint that
                    // contains the row count.
                    UpdateBadge();
                    UpdateAccessibility();
                }

                if(propertyName == nameof(Active))
                    Device.BeginInvokeOnMainThread(Update);
            }

            protected override void OnBindingContextChanged()
            {
                base.OnBindingContextChanged();
                Update();
            }

            private void Update()
            {
                // Update can be queued by BeginInvokeOnMainThread and run after disposal, so it
                // stops on a disposed button or when no TabInfo is bound.
                if (IsDisposed)
                    return;
                
                if (Model == null)
                    return;

                UpdateSelection();
                UpdateImage();
                UpdateTitle();
                UpdateBadge();
                UpdateAccessibility();
            }

            private void UpdateSelection()
            {
                // The first tab gets different left edges so that borders do not double up where
                // tabs meet.
                bool isFirst = Model.Index == 0;

                //Tab Border
                if (Device.RuntimePlatform == Device.iOS)
                {
                    _borderGrid.Margin = new Thickness(isFirst ? -2 : -1, -1, 0, 1);
                    // Inactive tabs keep a 1-unit blue line at the bottom; an active tab gets the
                    // same 1 unit from the selection view's own padding in panel color, so its
                    // height matches but the line under it disappears.
                    _borderGrid.Padding = new Thickness(left: 1, top: 0, right: 1, bottom: Active == false ? 1 : 0);
                    _selectionView.Padding = new Thickness(left: 0, top: 0, right: 0, bottom: Active ? 1 : 0);
                }
                else
                {
                    _borderGrid.Padding = new Thickness(left: isFirst == false ? 1 : 0, top: 0, right: 0, bottom: Active == false ? 1 : 0);
                    _selectionView.Padding = new Thickness(left: isFirst ? 1 : 0, top: 0, right: 0, bottom: Active ? 1 : 0);
                }

                //Tab Selection
                _selectionView.BackgroundColor = Active ? ThemeManager.Current.PanelBackgroundColor : ThemeManager.Current.FormBackgroundColor;
                _titleLabel.TextColor = Active ? ThemeManager.Current.TabSelectedTextColor : ThemeManager.Current.TabTextColor;
            }

            private void UpdateBadge()
            {
                // The badge controls are created lazily; they stay null while the badge has never
                // been non-blank, and then there is nothing to update.
                InitBadgeControls();

                if (_badgeValueContainer == null)
                    return;

                _badgeValueContainer.IsVisible = !string.IsNullOrWhiteSpace(BadgeValue);
                _badgeValue.Text = BadgeValue;

                // Font size shrinks as the text grows: "-" or "7" use 11, "42" uses 10, "123" uses
                // 8, and four or more characters use 5.75.
                switch (BadgeValue?.ToString()?.Length)
                {
                    case null:
                    case 0:
                    case 1:
                        _badgeValue.FontSize = 11;
                        break;
                    case 2:
                        _badgeValue.FontSize = 10;
                        break;
                    case 3:
                        _badgeValue.FontSize = 8;
                        break;
                    default:
                        _badgeValue.FontSize = 5.75;
                        break;
                }
            }

            private void UpdateImage()
            {
                _image.Source = Model?.ImageSource;
            }

            private void UpdateTitle()
            {
                _titleLabel.Text = Model.Text;
            }

            private void InitBadgeControls()
            {
                if (string.IsNullOrWhiteSpace(BadgeValue))
                    return;

                // Created only once; later badge changes reuse the same label and container.
                if (_badgeValueContainer != null)
                    return;

                _badgeValue = new Label
                {
                    TextColor = ThemeManager.Current.TextColorSelected,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 10,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(0)
                };

                // A 16.5-square rounded badge placed at the top-right of the icon cell, starting
                // hidden until UpdateBadge sets its visibility.
                _badgeValueContainer = new Grid
                {
                    WidthRequest = 16.5,
                    HeightRequest = 16.5,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.End,
                    Padding = new Thickness(3.5, 0),
                    Children = 
                    {
                        new MiriTroRoundedBox
                        {
                            BackgroundColor = ThemeManager.Current.LanveRixBlue,
                            CornerRadius = 8,
                            Opacity = 0.85
                        },
                        _badgeValue
                    },
                    IsVisible = false
                };

                // Same cell as the image, so the badge overlays the icon.
                _iconContainer.Children.Add(_badgeValueContainer, 1, 2, 0, 1);
            }

            private void UpdateAccessibility()
            {
                if (IsDisposed || Model == null)
                    return;
                
                this.Accessibility()
                    ?.Set()
                    ?.Name(Model.Text)
                    ?.Hint(Helpers.ConcatNonWhiteSpaceStrings(" ", new [] { GetTabPositionAccessibilityText(), GetBadgeAccessibilityText() }))
                    ?.IsSelected(Active);
            }

            private string GetBadgeAccessibilityText()
            {
                int n = RowCount;
                // A count of 5 gives "(5 rows)" with the localized word; the "-" placeholder or 0
                // fails this test and adds nothing.
                return n > 0 ? $"({n} {GetRowText(n)})" : null;
            }

            private string GetRowText(int rowCount) => LocalizationManager.t(rowCount == 1 ? "row" : "rows");
            
            /// <summary>
            /// Non-numeric badge text such as "-" counts as 0 rows.
            /// </summary>
            private int RowCount => int.TryParse(BadgeValue, out int n) ? n : 0;

            private string GetTabPositionAccessibilityText()
            {
                // Returns an empty string when the accessibility service turns off tab counts.
                if (!AccessibilityAttributesService.Instance.IncludeTabCount)
                    return string.Empty;

                return Helpers.ConcatNonWhiteSpaceStrings(" ", new [] 
                    { 
                        (Model.Index + 1).ToString(), //Current
                        LocalizationManager.t("of"), //of
                        _tabBarSwitcher.TabCount.ToString() //Tab Count
                    });
            }

            protected override void OnDisposed()
            {
                // Releases each child control and the switcher reference before the base disposal
                // runs.
                Helpers.Release(ref _titleLabel);
                Helpers.Release(ref _selectionView);
                Helpers.Release(ref _iconContainer);
                Helpers.Release(ref _badgeValue);
                Helpers.Release(ref _badgeValueContainer);
                Helpers.Release(ref _borderGrid);
                Helpers.Release(ref _tabBarSwitcher);
                Helpers.Release(ref _image);

                base.OnDisposed();
            }
        }
        /// <summary>
        /// Observable model for one tab; changes to BadgeValue, Active and Width raise
        /// notifications that drive the button's bindings.
        /// </summary>
        private class TabInfo : ObservableObject
        {
            //***************************************************************************************
            #region Members
            private string _badgeValue;
            private double _width;
            bool _active;
            #endregion
            //***************************************************************************************
            #region Properties
            public string Text { get; private set; }
            public ImageSource ImageSource { get; private set; }
            public View TabContent { get; private set; }
            
            public string BadgeValue { get => _badgeValue; set => SetProperty(ref _badgeValue, value);  }
            public bool Active { get => _active; set => SetProperty(ref _active, value); }
            public int Index { get; private set; }
            public double Width { get => _width; set => SetProperty(ref _width, value); }
            #endregion
            //***************************************************************************************
            public TabInfo(View tabContent, int index, string text, ImageSource imageSource)
            {
                TabContent = tabContent;
                Index = index;
                Text = text;
                ImageSource = imageSource;
                // Only the tab at index 0 starts active; SwitchTab corrects this on later
                // selections.
                Active = index == 0;
            }
        }
        
        #endregion
        //***************************************************************************************
        #region Members
        ObservableCollection<TabButton> _tabButtons = new ObservableCollection<TabButton>();
        ScrollView _tabScrollView;
        AccessibilityContainer<StackLayout> _tabView;
        /// <summary>
        /// -1 means nothing selected yet; the first AddTab then selects tab 0 without raising
        /// events.
        /// </summary>
        int _selectedTab = -1;
        /// <summary>
        /// Guards Dispose so that its release steps run only once.
        /// </summary>
        readonly Disposer _disposer = new Disposer();
        #endregion
        //***************************************************************************************
        #region Properties
        public int SelectedTab { 
            get =>  _selectedTab;
            set
            {
                // Any assignment, including one from a tap, goes through SwitchTab with events
                // raised; setting the current index does nothing.
                SwitchTab(value, true);
            }
        }

        /// <summary>
        /// Awaited after the new button is marked active and scrolled into view, but before the tab
        /// contents change visibility.
        /// </summary>
        public Func<Task> OnTabSwitchingAsync { get; set; }

        public Action OnTabSwitched { get; set; }

        public int TabCount => _tabButtons.Count;
        #endregion
        //***************************************************************************************
        public MiriTroTabBarSwitcher()
        {
            // Also fixes the width of each button's icon column, because TabButton reads
            // HeightRequest when it is built.
            HeightRequest = 45;
            Padding = new Thickness(0);
            Margin = new Thickness(0);

            _tabView = new AccessibilityContainer<StackLayout>();
            _tabView.ContentLayout.Margin = new Thickness(0);
            _tabView.ContentLayout.BackgroundColor = ThemeManager.Current.PanelBackgroundColor;
            _tabView.ContentLayout.HorizontalOptions = LayoutOptions.Fill;
            _tabView.ContentLayout.VerticalOptions = LayoutOptions.Fill;
            _tabView.ContentLayout.Orientation = StackOrientation.Horizontal;
            _tabView.ContentLayout.Spacing = 0;
            _tabView.ContentLayout.Padding = new Thickness(0);

            _tabScrollView = new ScrollView
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                BackgroundColor = ThemeManager.Current.PanelBackgroundColor,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = ScrollOrientation.Horizontal,
                Content = _tabView
            };

            // Button widths depend on the strip's width, so they are recomputed whenever it
            // resizes.
            _tabScrollView.SizeChanged += OnSizeChanged;

            Content = _tabScrollView;

            //Accessibility
            _tabView.ContentLayout.Accessibility()?.Set()?.ControlType(AccessibleControlTypes.TabBar);
        }

        /// <summary>
        /// async void event handler; width 0 or no tabs skips the recalculation, and since any tab
        /// selects index 0, SelectedTab is then a valid index for EnsureVisible.
        /// </summary>
        private async void OnSizeChanged(object sender, System.EventArgs e)
        {
            if(_tabScrollView.Width > 0 && _tabButtons.Count > 0)
            {
                //Change the width of all the buttons
                double width = CalcButtonWidth();

                foreach(var tb in _tabButtons)
                    tb.Model.Width = width;

                //Make sure that we are visible
                await EnsureVisible(SelectedTab);
            }
        }

        double CalcButtonWidth()
        {
            // The target is six buttons across. With width 600: 4 tabs give 150 each; 9 tabs give
            // 66.7, which is below 100, so the width becomes 600 / 6 = 100 and the rest scroll.
            double optWidth = _tabScrollView.Width / 6;
            double calcWidth = _tabScrollView.Width / _tabButtons.Count;

            if(calcWidth < optWidth)
                calcWidth = _tabScrollView.Width / (int)(_tabScrollView.Width / optWidth);

            return calcWidth;
        }

        void OnSelectionChanged(TabInfo tabInfo)
        {
            if (tabInfo == null)
                return;

            // Re-tapping the selected tab does not raise the switch callbacks again.
            if (SelectedTab != tabInfo.Index)
                SelectedTab = tabInfo.Index;
        }
        //*******************************************************************
        #region Item Management
        public void AddTabs(TabCollection tabs)
        {
            foreach (var tab in tabs)
                AddTab(tab.Text, tab.ImageName, tab.ShowRowCount, tab.TabContent);

            // After all buttons are added, their order is registered with the accessibility
            // container in one commit.
            _tabView.ViewOrder.Add(_tabView.ContentLayout.Children).Commit();
        }

        int AddTab(string text, string imageName, bool showRowCount, View tabContent)
        {
            // Index equals the count before adding, so indexes follow insertion order from 0. The
            // badge starts as "-" when row counts are shown, and null (no badge) otherwise.
            TabInfo tabInfo = new TabInfo(tabContent: tabContent, index: _tabButtons.Count, text: text, imageSource: MiriTroImageSource.ForImage(imageName))
            {
                BadgeValue = showRowCount ? "-" : null //Gets populated later
            };

            var tabButton = new TabButton(this)
            {
                BindingContext = tabInfo
            };

            _tabButtons.Add(tabButton);

            if (_tabButtons.Count > 0)
            {
                (tabInfo.TabContent.Parent as Layout).LowerChild(tabInfo.TabContent);
                tabInfo.TabContent.IsVisible = false;
            }

            var retVal = _tabButtons.Count - 1;

            if (SelectedTab == -1)
                SwitchTab(retVal, false);

            _tabView.ContentLayout.Children.Add(tabButton);

            return retVal;
        }

        public void SetTabRowCount(int index, int rowCount)
        {
            // Out-of-range indexes are ignored.
            if (index < 0 || index >= _tabButtons.Count)
                return;

            // Sets the button's BadgeValue directly rather than the model's, for example 0 becomes
            // "0".
            _tabButtons[index].BadgeValue = $"{rowCount}";
        }
        #endregion
        //***************************************************************************************
        public async Task EnsureVisible(int tabIndex)
        {
            var tabButton = _tabButtons[tabIndex];

            // Before layout, either width is 0 and there is nothing to measure, so no scroll
            // happens.
            if (_tabScrollView.Width <= 0 || tabButton.Width <= 0)
                return;

            //Layout
            double itemLeft = tabButton.X;
            double itemRight = tabButton.X + tabButton.Width;
            double viewLeft = _tabScrollView.ScrollX;
            double viewWidth = _tabScrollView.Width;
            double viewRight = _tabScrollView.ScrollX + viewWidth;

            //Check if we are outside the visible area
            if (itemRight < viewLeft || itemLeft < viewLeft)
                await _tabScrollView.ScrollToAsync(itemLeft, 0, true);
            else if (itemRight > viewRight || itemLeft > viewRight)
                await _tabScrollView.ScrollToAsync(itemRight - viewWidth, 0, true);
        }

        async void SwitchTab(int tabIndex, bool raiseEvent)
        {
            if (_selectedTab == tabIndex)
                return;

            // Stored before any await, so a repeated call with the same index returns early.
            _selectedTab = tabIndex;

            foreach (var tabButton in _tabButtons)
                tabButton.Active = tabButton.Model.Index == SelectedTab;

            // async void: callers continue while the scroll and callbacks are still pending.
            await EnsureVisible(tabIndex);

            if (OnTabSwitchingAsync != null && raiseEvent)
                await OnTabSwitchingAsync();

            foreach (var tabButton in _tabButtons)
            {
                // Only the active tab's content stays visible, and it is raised above its siblings
                // in its parent layout.
                tabButton.Model.TabContent.IsVisible = tabButton.Active;

                if (tabButton.Active)
                    (tabButton.Model.TabContent.Parent as Layout).RaiseChild(tabButton.Model.TabContent);
            }
                
            if(OnTabSwitched != null && raiseEvent)
                OnTabSwitched();
        }

        public void Dispose()
        {
            // Goes on only when _disposer.Dispose returns true.
            if (!_disposer.Dispose(this))
                return;

            Helpers.Release(ref _tabView);
            Helpers.ReleaseAll(ref _tabButtons);

            if (_tabScrollView != null)
            {
                // The handler is detached before the scroll view is released, so no later resize
                // reaches a disposed switcher.
                _tabScrollView.SizeChanged -= OnSizeChanged;
                Helpers.Release(ref _tabScrollView);
            }

            OnTabSwitchingAsync = null;
        }
    }
}

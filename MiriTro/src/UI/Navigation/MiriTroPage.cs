/*
 * Provides a base content page that builds a shell around subclass content: an outer grid holding
 * a progress container, a bottom context-menu strip and an optional server-info label. Subclasses
 * place their view with SetProgressContent. They add menu entries by overriding
 * GetExtraContextMenuOptions and OnProcessExtraContextMenuAsync, and one list feeds both the top
 * action sheet (entries with ShowTop) and the bottom strip (entries with ShowBottom). RefreshShell
 * re-reads the header, the label text and the bottom options on the main thread, and runs when
 * content is set and on each appearance. BeginProgress, PauseProgress and PauseSpinner return
 * tokens that undo their change when disposed, and all three use one lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.UI.Pages;
using MiriTro.UI.Popups;
using MiriTro.Utilities;
using Context = MiriTro.Utilities.Context;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Page = Xamarin.Forms.Page;


namespace MiriTro.UI.Navigation
{
    public abstract class MiriTroPage : ContentPage, IMiriTroPage
    {
        /// <summary>
        /// Height requested for the server-info label in the second row of the outer grid.
        /// </summary>
        private const int INFO_BAR_HEIGHT = 16;

        /// <summary>
        /// Held by the progress methods and their undo actions, so that checking the container's
        /// state and changing it happen together.
        /// </summary>
        private readonly object _progressLock = new object();
        private Grid _mainContent;
        private MiriTroProgressContainer _progressContainer;
        /// <summary>
        /// Inner grid wrapped by the progress container; SetProgressContent puts the subclass view
        /// in row 0 and the context-menu strip in row 1.
        /// </summary>
        private Grid _progressedContent;
        private Label _infoLabel;
        private PageHeader _pageHeader;
        private ContextMenuStrip _contextMenuStrip;

        public TaskSynchronizer TaskSynchronizer { get; } = new TaskSynchronizer();
        public virtual bool ShowLogoutMenuOption => false;
        public virtual bool ShowHomeMenuOption => false;
        public virtual bool ShowSettingsMenuOption => false;
        public virtual bool ShowServerConnection => false;
        public virtual bool ShowNotifications => false;
        /// <summary>
        /// Explicit interface member: the name this page reports through IMiriTroPage is its Title.
        /// </summary>
        string IMiriTroPage.Name => Title;

        /// <summary>
        /// Dispose continues past its first line only when this object's Dispose call returns true.
        /// </summary>
        private readonly Disposer _disposer = new Disposer();

        public MiriTroPage()
        {
            // Keeps content out of the iOS notch and home-indicator areas; the setting applies
            // only on iOS.
            On<iOS>().SetUseSafeArea(true);
            BackgroundColor = ThemeManager.Current.LanveRixBlue;
            _pageHeader = new PageHeader(this);
            // Row 0 stretches to fill the space for the subclass view; row 1 takes the strip's own
            // height.
            _progressedContent = new Grid
            {
                RowSpacing = 0,
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = GridLength.Star},
                    new RowDefinition {Height = GridLength.Auto}
                }
            };
            // The container stacks its overlay layers above this grid.
            _progressContainer = new MiriTroProgressContainer { View = _progressedContent };
            // The progress container fills row 0 of the outer grid. Row 1 is left for the
            // server-info label, which InitInfoLabel adds later.
            _mainContent = new Grid
            {
                BackgroundColor = ThemeManager.Current.PanelBackgroundColor,
                RowSpacing = 0,
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = GridLength.Star},
                    new RowDefinition {Height = GridLength.Auto}
                },
                Children =
                {
                    _progressContainer
                }
            };

            // Taps on bottom options reach OnProcessExtraContextMenu. The strip is assigned to row
            // 1 here but joins a grid only when SetProgressContent runs.
            _contextMenuStrip = new ContextMenuStrip(OnProcessExtraContextMenu);
            Grid.SetRow(_contextMenuStrip, 1);
            Content = _mainContent;
        }

        /// <summary>
        /// Runs the subclass handler for a bottom-strip choice through Helpers.InvokeUIAction with
        /// a delayed progress type.
        /// </summary>
        private async void OnProcessExtraContextMenu(string selectedOption)
        {
           await Helpers.InvokeUIAction(this, () => OnProcessExtraContextMenuAsync(selectedOption), ProgressTypes.Delayed, false);
        }

        /// <summary>
        /// The localized labels also serve as identifiers, because ProcessSelectedOption compares
        /// the text returned by the sheet against these same strings.
        /// </summary>
        private string GetMenuText(MenuOptions menuOption)
        {
            switch (menuOption)
            {
                case MenuOptions.LogOut:
                    return LocalizationManager.t("Log Out");

                case MenuOptions.Settings:
                    return LocalizationManager.t("Settings");

                default:
                    // Only the two enum values have labels; any other value throws.
                    throw new ArgumentOutOfRangeException(nameof(menuOption));
            }
        }

        /// <summary>
        /// Does nothing while progress is shown or when there are no top options. Otherwise it
        /// opens an action sheet of the extra and global labels and sends the chosen text on to
        /// ProcessSelectedOption.
        /// </summary>
        public async void ShowOptionMenu()
        {
            if (_progressContainer != null && _progressContainer.IsProgressShown()) return;
            if (GetTopMenuOptions(out var allOptions, out var extraContextMenuOptions, out var globalOptions) == 0) return;


            await Helpers.InvokeUIAction(this, async () =>
            {
                string selectedOption;

                // The spinner is hidden while the sheet is open and comes back when the token is
                // disposed; a null token from PauseSpinner is allowed by using.
                using (PauseSpinner())
                {
                    selectedOption = await this.DisplayActionSheet(LocalizationManager.t("Options"),
                        LocalizationManager.t("Cancel"), null, allOptions.ToArray());
                }

                await ProcessSelectedOption(extraContextMenuOptions, globalOptions.ToArray(), selectedOption);
            }, ProgressTypes.Show, false, false);
        }

        /// <summary>
        /// Tells whether ShowOptionMenu would show anything; it builds the option arrays and throws
        /// them away.
        /// </summary>
        public bool HasMenuOptions()
        {
            return GetTopMenuOptions(out var all, out var extra, out var global) > 0;
        }

        /// <summary>
        /// The list is built as extra options marked ShowTop, then Settings, then Log Out, each
        /// global entry only when its override is true, and the total count is returned. Example:
        /// one ShowTop extra option with only ShowLogoutMenuOption true gives allOptions of length
        /// 2 and globalOptions holding just the Log Out text.
        /// </summary>
        private int GetTopMenuOptions(out string[] allOptions, out string[] extraContextMenuOptions,
            out string[] globalOptions)
        {
            var all = new List<string>();
            var globalTempList = new List<string>();

            // Any exception from the subclass's option list is swallowed and treated as having no
            // extra options.
            try
            {
                extraContextMenuOptions =
                    GetExtraContextMenuOptions()?.Where(o => o.ShowTop).Select(o => o.Title)?.ToArray();
            }
            catch
            {
                extraContextMenuOptions = null;
            }

            if (ShowSettingsMenuOption)
            {
                globalTempList.Add(GetMenuText(MenuOptions.Settings));
            }

            if (ShowLogoutMenuOption)
            {
                globalTempList.Add(GetMenuText(MenuOptions.LogOut));
            }

            if (extraContextMenuOptions != null && extraContextMenuOptions.Length > 0)
            {
                all.AddRange(extraContextMenuOptions);
            }

            if (globalTempList.Count > 0)
            {
                all.AddRange(globalTempList);
            }

            allOptions = all.ToArray();
            globalOptions = globalTempList.ToArray();

            return allOptions.Length;
        }

        /// <summary>
        /// Returns null when the subclass supplies no options, otherwise a deferred filter of the
        /// ShowBottom entries, which RefreshShell passes to the strip.
        /// </summary>
        private IEnumerable<ContextMenuInfo> GetBottomMenuOptions()
        {
            var menuOptions = GetExtraContextMenuOptions();
            if (menuOptions == null) return null;

            return menuOptions.Where(o => o.ShowBottom);
        }

        /// <summary>
        /// Override to supply menu entries; the ShowTop and ShowBottom flags on each entry decide
        /// whether it appears in the action sheet, the bottom strip or both.
        /// </summary>
        protected virtual IEnumerable<ContextMenuInfo> GetExtraContextMenuOptions()
        {
            return null;
        }

        /// <summary>
        /// Override to act on a chosen extra option; it receives the selected option string from
        /// either menu.
        /// </summary>
        protected virtual Task OnProcessExtraContextMenuAsync(string selectedOption)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Extra options are checked first, so an extra option whose title equals a global label
        /// goes to the subclass and not to logout or settings.
        /// </summary>
        private async Task ProcessSelectedOption(string[] extraOptions, string[] globalOptions, string selectedOption)
        {
            if (extraOptions != null && extraOptions.Contains(selectedOption))
            {
                await OnProcessExtraContextMenuAsync(selectedOption);
                return;
            }

            if (globalOptions != null && globalOptions.Contains(selectedOption))
            {
                if (selectedOption == GetMenuText(MenuOptions.LogOut))
                    await SessionManager.Instance.PerformLogout();

                else if (selectedOption == GetMenuText(MenuOptions.Settings))
                    await SettingsPage.Show();
            }
        }

        /// <summary>
        /// Clears the inner grid, adds the given view and adds the strip again, then updates the
        /// info label and the shell. Subclasses call it each time they place or swap their content.
        /// </summary>
        protected void SetProgressContent(View view)
        {
            _progressedContent.Children.Clear();
            _progressedContent.Children.Add(view);
            _progressedContent.Children.Add(_contextMenuStrip);

            InitInfoLabel();

            RefreshShell();
        }

        /// <summary>
        /// The label is created the first time it is needed and is only shown or hidden after that,
        /// so repeated calls never add a second label to the outer grid.
        /// </summary>
        private void InitInfoLabel()
        {
            if (ShowServerConnection && SessionManager.Instance.ActiveServer != null)
            {
                if (_infoLabel == null)
                {
                    _infoLabel = new Label
                    {
                        BackgroundColor = ThemeManager.Current.LanveRixBlue,
                        FontSize = 10,
                        TextColor = ThemeManager.Current.TextColorSelected,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        HeightRequest = INFO_BAR_HEIGHT,
                        GestureRecognizers =
                        {
                            new TapGestureRecognizer
                            {
                                // Tapping the label shows the about screen through InvokeUIAction
                                // with a delayed progress type.
                                Command = new Command(async () =>
                                {
                                    await Helpers.InvokeUIAction(this, VersionManager.ShowAbout, ProgressTypes.Delayed,
                                        false);
                                })
                            }
                        }
                    };

                    // Row 1 of the outer grid places the label below the progress container,
                    // outside its overlay layers.
                    Grid.SetRow(_infoLabel, 1);
                    _mainContent.Children.Add(_infoLabel);
                }

                _infoLabel.IsVisible = true;
            }
            else if (_infoLabel != null)
            {
                _infoLabel.IsVisible = false;
            }
        }

        /// <summary>
        /// The work is queued onto the main thread, so this may be called from other threads;
        /// exceptions are logged and not thrown.
        /// </summary>
        public virtual void RefreshShell()
        {
            Helpers.SafeBeginInvokeOnMainThread(() =>
            {
                try
                {
                    _pageHeader?.Refresh();

                    if (_infoLabel != null)
                    {
                        // The label exists only after InitInfoLabel has created it; any exception
                        // from reading ActiveServer is caught and logged below.
                        _infoLabel.Text = SessionManager.Instance.ActiveServer.ToString();
                    }

                    // The bottom options are asked for again on every refresh, so changes to the
                    // subclass's list appear on the next appearance or content change.
                    _contextMenuStrip?.SetContextMenuOptions(GetBottomMenuOptions());
                }
                catch (Exception ex)
                {
                    LogManager.Trace($"Error {nameof(RefreshShell)}: {ex}", true);
                }
            }, nameof(RefreshShell));
        }

        /// <summary>
        /// Root pages answer a back press with NavigateBackResult.None and are not popped.
        /// </summary>
        public virtual bool IsRoot => false;

        public Page ToPage()
        {
            return this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // The page becomes the current form before the shell refresh; failures in these
                // two steps are logged and not thrown.
                FormManager.Instance.CurrentForm = this;
                RefreshShell();
            }
            catch (Exception ex)
            {
                LogManager.Error(ex, nameof(OnAppearing));
            }
        }

        /// <summary>
        /// Returns null when there is no container or progress is already showing. Otherwise it
        /// disables the page, asks for progress (delayed by default) and returns a token whose
        /// disposal calls EndProgress, even when ShowProgress threw.
        /// </summary>
        public IDisposable BeginProgress(bool delayed = true)
        {
            lock (_progressLock)
            {
                if (_progressContainer == null) return null;
                if (_progressContainer.IsProgressShown()) return null;

                try
                {
                    IsEnabled = false;
                    _progressContainer?.ShowProgress(delayed);
                }
                catch
                {
                    // ignored
                }

                return new DisposableAction(EndProgress);
            }
        }

        /// <summary>
        /// Hides the dark layer while the container's flag and top layer stay as they are; the
        /// result is null when no progress is shown.
        /// </summary>
        public IDisposable PauseProgress()
        {
            lock (_progressLock)
            {
                return _progressContainer?.PauseProgress();
            }
        }

        /// <summary>
        /// Returns null when the spinner is not visible, so disposing the result can never show a
        /// spinner that was not showing before.
        /// </summary>
        public IDisposable PauseSpinner()
        {
            lock (_progressLock)
            {
                if (_progressContainer == null) return null;
                if (!_progressContainer.IsSpinnerVisible()) return null;

                _progressContainer.HideSpinner();
                return new DisposableAction(ResumeSpinner);
            }
        }

        /// <summary>
        /// Exceptions are ignored, so disposing a progress token never throws out of a using block.
        /// </summary>
        private void EndProgress()
        {
            try
            {
                lock (_progressLock)
                {
                    IsEnabled = true;
                    _progressContainer?.HideProgress();
                }
            }
            catch
            {
                // ignored
            }
        }

        private void ResumeSpinner()
        {
            try
            {
                lock (_progressLock)
                {
                    _progressContainer?.ShowSpinner();
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// OnDisposed runs before the child views are released, so subclass cleanup can still reach
        /// them.
        /// </summary>
        public void Dispose()
        {
            if(!_disposer.Dispose(this)) return;

            OnDisposed();

            Helpers.Release(ref _mainContent);
            Helpers.Release(ref _progressContainer);
            Helpers.Release(ref _progressedContent);
            Helpers.Release(ref _infoLabel);
            Helpers.Release(ref _pageHeader);
            Helpers.Release(ref _contextMenuStrip);
        }

        protected virtual void OnDisposed()
        {
        }

        /// <summary>
        /// The checks run in order: a loading form ignores the press, an open popup is closed
        /// first, and a root page stays; only after all three does the overridable pop run.
        /// </summary>
        public async ValueTask<NavigateBackResult> PerformBackButtonPress(bool includeTreeView)
        {
            if (this is IMiriTroForm form)
            {
                if (form.IsLoading)
                {
                    return NavigateBackResult.None;
                }
            }
            
            var isPopupOpen = await PopupManager.NavigateBackAsync();
            if (isPopupOpen)
            {
                return NavigateBackResult.PopupClosed;
            }

            if (IsRoot)
            {
                return NavigateBackResult.None;
            }

            return await OnPerformBackButtonPress(includeTreeView);
        }

        /// <summary>
        /// The default ignores includeTreeView, passes this page to NavigationHelper.PopPageAsync
        /// and reports FormClosed.
        /// </summary>
        protected virtual async Task<NavigateBackResult> OnPerformBackButtonPress(bool includeTreeView)
        {
            await NavigationHelper.PopPageAsync(this);
            return NavigateBackResult.FormClosed;
        }

        /// <summary>
        /// Keys for the built-in global entries; GetMenuText turns them into the labels that are
        /// shown and compared.
        /// </summary>
        private enum MenuOptions
        {
            LogOut,
            Settings
        }
    }
}

/*
 * Stacks three children in one grid cell: the wrapped content, a black overlay with a centered
 * spinner, and a transparent layer on top. ShowProgress makes both overlays visible at once but
 * starts the black one at zero opacity, then raises it at once or after a short delay. One lock
 * and the _showProgress flag coordinate the show, hide, pause and spinner calls, and most of them
 * queue their visual changes onto the main thread. After Dispose the child references are null,
 * and the methods find that and skip their work.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using MiriTro.Managers;
using MiriTro.Utilities;


namespace MiriTro.UI.Navigation
{
    public class MiriTroProgressContainer : Grid, IDisposable
    {
        /// <summary>
        /// Milliseconds the black overlay stays at zero opacity when progress is shown with delayed
        /// set.
        /// </summary>
        private const int PROGRESS_DISPLAY_DELAY = 250;

        private readonly object _lockObj = new object();
        private Grid _progressGrid;
        private Grid _disableGrid;
        private ActivityIndicator _activityIndicator;
        /// <summary>
        /// True from ShowProgress until HideProgress; the spinner and opacity changes are skipped
        /// while it is false.
        /// </summary>
        private bool _showProgress;
        private ContentView _contentView;

        /// <summary>
        /// Content shown beneath the overlays; setting it after Dispose has no effect.
        /// </summary>
        public View View
        {
            get => _contentView?.Content;
            set
            {
                if (_contentView != null)
                    _contentView.Content = value;
            }
        }
    
        public MiriTroProgressContainer()
        {
            // A 3x3 grid with a fixed 50 by 50 middle cell keeps the spinner centered at any
            // container size.
            _progressGrid = new Grid
            {
                BackgroundColor = Color.Black,
                Opacity = 0.5,
                IsVisible = false,

                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = 50 },
                    new RowDefinition { Height = GridLength.Star },
                },

                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 50 },
                    new ColumnDefinition { Width = GridLength.Star },
                }
            };

            _activityIndicator = new ActivityIndicator
            {
                IsVisible = true,
                IsRunning = true,
                Scale = 2
            };

            _progressGrid.Children.Add(_activityIndicator, 1, 1);

            _contentView = new ContentView();

            _disableGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                IsVisible = false
            };

            // Later children draw on top, so the transparent layer is topmost and the content is
            // at the bottom.
            Children.Add(_contentView);
            Children.Add(_progressGrid);
            Children.Add(_disableGrid);

            BackgroundColor = ThemeManager.Current.PanelBackgroundColor;
        }

        /// <summary>
        /// Example: ShowProgress(true) shows both layers with the black one at opacity 0; 250 ms
        /// later DisplayProgress raises it to 0.5, unless HideProgress has cleared _showProgress in
        /// the meantime.
        /// </summary>
        public void ShowProgress(bool delayed)
        {
            Helpers.SafeBeginInvokeOnMainThread(() =>
            {
                lock (_lockObj)
                {
                    if (_disableGrid == null || _progressGrid == null)
                    {
                        return;
                    }

                    _showProgress = true;

                    _disableGrid.IsVisible = true;
                    _progressGrid.Opacity = 0;
                    _progressGrid.IsVisible = true;
                    // Restores the spinner in case an earlier HideSpinner left it hidden.
                    ShowSpinner();

                    if (delayed)
                    {
                        WaitAndDisplayProgress();
                    }
                    else
                    {
                        DisplayProgress();
                    }
                }
            }, "Failed to ShowProgress");
        }

        /// <summary>
        /// Acts only while progress is shown, so it does nothing outside a progress run.
        /// </summary>
        public void HideSpinner()
        {
            Helpers.SafeBeginInvokeOnMainThread(() =>
            {
                lock (_lockObj)
                {
                    if (_showProgress)
                    {
                        if (_activityIndicator != null)
                        {
                            _activityIndicator.IsVisible = false;
                        }
                    }
                }
            }, "Failed to HideSpinner");
        }

        public void ShowSpinner()
        {
            Helpers.SafeBeginInvokeOnMainThread(() =>
            {
                lock (_lockObj)
                {
                    if (_showProgress)
                    {
                        if (_activityIndicator != null)
                        {
                            _activityIndicator.IsVisible = true;
                        }
                    }
                }
            }, "Failed to ShowSpinner");
        }

        /// <summary>
        /// Opacity is raised only from exactly 0, so a second call or a late delayed call leaves an
        /// overlay that is already shown unchanged.
        /// </summary>
        private void DisplayProgress()
        {
            lock (_lockObj)
            {
                if (_showProgress)
                {
                    if (_progressGrid?.Opacity == 0)
                    {
                        _progressGrid.Opacity = 0.5;
                    }
                }
            }
        }

        /// <summary>
        /// The catch-all keeps a failing delay or display from escaping this async void method as
        /// an unhandled exception.
        /// </summary>
        private async void WaitAndDisplayProgress()
        {
            try
            {
                await Task.Delay(PROGRESS_DISPLAY_DELAY);
                DisplayProgress();
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// The flag is cleared under the lock at once, so a pending delayed DisplayProgress sees
        /// false and does nothing; hiding the layers is queued onto the main thread.
        /// </summary>
        public void HideProgress()
        {
            lock (_lockObj)
            {
                _showProgress = false;
                if (_disableGrid == null && _progressGrid == null)
                    return;

                Helpers.SafeBeginInvokeOnMainThread(() =>
                {
                    if (_disableGrid != null)
                        _disableGrid.IsVisible = false;

                    if (_progressGrid != null)
                        _progressGrid.IsVisible = false;
                }, "Failed to HideProgress");
            }
        }

        /// <summary>
        /// Hides only the black overlay, leaving the top layer and the flag unchanged; the returned
        /// token shows it again if progress is still running.
        /// </summary>
        public IDisposable PauseProgress()
        {
            lock (_lockObj)
            {
                if (!IsProgressShown()) return null;
                if (_progressGrid == null) return null;

                _progressGrid.IsVisible = false;
                return new DisposableAction(ResumeProgress);
            }
        }

        /// <summary>
        /// Does nothing once progress has ended or after Dispose.
        /// </summary>
        private void ResumeProgress()
        {
            if (!IsProgressShown()) return;
            if (_progressGrid == null) return;

            _progressGrid.IsVisible = true;
        }

        public bool IsProgressShown()
        {
            lock (_lockObj)
            {
                return _showProgress;
            }
        }

        /// <summary>
        /// Taking the lock again inside IsProgressShown works because Monitor locks are reentrant
        /// for the thread that holds them.
        /// </summary>
        public bool IsSpinnerVisible()
        {
            lock (_lockObj)
            {
                return IsProgressShown() && (_activityIndicator?.IsVisible == true);
            }
        }

        /// <summary>
        /// References are cleared under the lock; main-thread actions still queued then find nulls
        /// and skip.
        /// </summary>
        public void Dispose()
        {
            lock (_lockObj)
            {
                _progressGrid = null;
                _activityIndicator = null;
                _contentView = null;
                _disableGrid = null;
            }

            GC.SuppressFinalize(this);
        }
    }
}

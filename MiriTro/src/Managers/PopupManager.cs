using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace MiriTro.Managers
{
    /// <summary>
    /// Shows form content as modal popups and closes them. Only popups created here are treated as
    /// ours.
    /// </summary>
    public static class PopupManager
    {
        private class MiriTroPopupPage : PopupPage
        {
            public bool PreventBack { get; set; }
        }

        /// <summary>
        /// Popups pushed by other code are not MiriTroPopupPage, so the cast yields null and they
        /// are neither closed nor disabled here.
        /// </summary>
        private static MiriTroPopupPage TopPopup => Rg.Plugins.Popup.Services.PopupNavigation.Instance?.PopupStack?.LastOrDefault() as MiriTroPopupPage;

        /// <summary>
        /// The page that will be disabled under a new popup: the topmost popup of ours if there is
        /// one, otherwise the current form's page.
        /// </summary>
        private static ContentPage TopPage => (ContentPage)TopPopup ?? (ContentPage)FormManager.Instance?.CurrentForm?.ToPage();

        public static Task ClosePopupAsync() => ClosePopupAsync(false);

        public static Task<bool> NavigateBackAsync() => ClosePopupAsync(true);

        private static async Task<bool> ClosePopupAsync(bool navigateBack)
        {
            var miriTroPopupPage = TopPopup;
            if (miriTroPopupPage == null) return false; // We are not the top page, so we dont need to close it.
            // A back navigation leaves a popup opened with preventBack in place and reports that
            // it was not handled.
            if (navigateBack && miriTroPopupPage.PreventBack) return false;
            try
            {
                await PopupNavigation.Instance.PopAsync(true);
            }
            catch
            {
                // This method tries not to throw exceptions, if we failed closing the popup there is nothing we can do about it.
            }
            // True means a popup was closed or a close was attempted, even when PopAsync threw.
            return true;
        }

        public static async Task ShowPopupAsync(View popupView, Action disappearing = null, bool preventBack = false)
        {
            var page = new MiriTroPopupPage
            {
                Content = popupView,
                CloseWhenBackgroundIsClicked = !preventBack,
                PreventBack = preventBack
            };

            // The current form spinner is paused while the popup is shown; disposing the returned
            // handle resumes it.
            var spinner = FormManager.Instance.CurrentForm?.PauseSpinner();
            // Captured before the push, so the page disabled on Appearing is the one underneath,
            // not the new popup.
            var topPage = TopPage;
            page.Appearing += (s, e) => { if (topPage != null) topPage.IsEnabled = false; };
            page.Disappearing += (s, e) => 
            {
                try { disappearing?.Invoke(); } catch { } // Silent try/catch. We do not want a problem with the procedure stop the procedure invoker.
                try { spinner?.Dispose(); } catch { } // Resume spinner on the main form
                // Each cleanup step is wrapped separately so a failure in one does not stop the
                // others from running.
                try { topPage.IsEnabled = true; } catch { }
            };

            await PopupNavigation.Instance.PushAsync(page);
        }
    }
}

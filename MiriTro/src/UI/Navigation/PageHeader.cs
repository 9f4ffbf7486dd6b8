/*
 * Sets the back button of a MiriTroPage and manages two toolbar buttons for it: notifications and
 * options. The constructor only creates the buttons. Refresh puts each one on the toolbar or takes
 * it off, based on the notification badge count and whether the page has menu options. Pressing
 * them opens the notification form or the page's option menu.
 */
using System;
using MiriTro.Managers;
using MiriTro.Utilities;
using Xamarin.Forms;

namespace MiriTro.UI.Navigation
{
    public class PageHeader : IDisposable
    {
        #region PROPERTIES

        private MiriTroPage _page;

        //Encabezados (Botones)
        private ToolbarItem _notificationButton;
        private ToolbarItem _optionsButton;

        #endregion

        #region IDISPOSABLE

        private readonly Disposer _disposer = new Disposer();
        public PageHeader(MiriTroPage page)
        {
            _page = page;

            InitBackButton();
            InitNotificationButton();
            InitOptionsButton();
        }

        #endregion

        #region HEADER

        private void InitBackButton()
        {
            // Root pages get no back button. The back title is the localized "Back" on Android and
            // empty elsewhere.
            NavigationPage.SetHasBackButton(_page, !_page.IsRoot);
            NavigationPage.SetBackButtonTitle(_page, Device.RuntimePlatform == "Android" ? LocalizationManager.t("Back") : string.Empty);
        }

        private void InitNotificationButton()
        {
            // With notifications off, the button stays null and UpdateNotificationButton does
            // nothing.
            if (!_page.ShowNotifications)
            {
                return;
            }

            this._notificationButton = new ToolbarItem(null, "Bell_Yellow.png", OnNotificationButtonClicked, ToolbarItemOrder.Primary);
        }

        private void InitOptionsButton()
        {
            this._optionsButton = new ToolbarItem(null, "MenuMeatballs_White.png", OnOptionButtonClicked, ToolbarItemOrder.Primary);
            AutomationProperties.SetName(this._optionsButton, LocalizationManager.t("Options"));
        }

        public void Refresh()
        {
            UpdateNotificationButton();
            UpdateOptionButton();
        }

        private void UpdateNotificationButton()
        {
            if (this._notificationButton == null || this._page == null)
            {
                return;
            }

            int ammountNotifications = FormBadgeManager.Instance.GetBadgeValue("Notifications");

            // Only exactly zero removes the button and only a positive count inserts it; a
            // negative count leaves the toolbar unchanged. Refresh runs this before
            // UpdateOptionButton and both insert at index 0, so when both are added at once the
            // options button ends up first.
            if (ammountNotifications == 0 && _page.ToolbarItems.Contains(this._notificationButton))
            {
                _page.ToolbarItems.Remove(this._notificationButton);
            }
            else if (ammountNotifications > 0 && !_page.ToolbarItems.Contains(this._notificationButton))
            {
                _page.ToolbarItems.Insert(0, this._notificationButton);
            }

            // With a count of 3 the name becomes "3 " followed by the localized "notifications".
            AutomationProperties.SetName(this._notificationButton, ammountNotifications + " " + LocalizationManager.t("notifications"));
        }

        private void UpdateOptionButton()
        {
            if (this._optionsButton == null || this._page == null)
            {
                return;
            }

            bool hasMenuOptions = this._page.HasMenuOptions();

            if (!hasMenuOptions && _page.ToolbarItems.Contains(this._optionsButton))
            {
                _page.ToolbarItems.Remove(this._optionsButton);
            }
            else if (hasMenuOptions && !_page.ToolbarItems.Contains(this._optionsButton))
            {
                _page.ToolbarItems.Insert(0, this._optionsButton);
            }
        }

        private async void OnNotificationButtonClicked()
        {
            await PushNotificationManager.Instance.OpenNotificationFormAsync();
        }

        private void OnOptionButtonClicked()
        {
            this._page?.ShowOptionMenu();
        }
        #endregion

        #region IDISPOSABLE
        public void Dispose()
        {
            if (!_disposer.Dispose(this))
            {
                return;
            }

            // Clearing the page makes any later Refresh return early.
            _page = null;

            Helpers.Release(ref _optionsButton);
            Helpers.Release(ref _notificationButton);
        }
        #endregion
    }
}

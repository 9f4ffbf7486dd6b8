/*
 * Starts the application. The constructor sets the theme and a placeholder navigation page, then
 * calls the async void Run without waiting for it. Run awaits InitApp, which initializes servers,
 * session, version info, language and cache in a fixed order, then LaunchUI, which tries a pending
 * app link, then the main menu, and logs out when neither is shown. Any exception from that
 * sequence is logged and shown in an alert.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.UI.Pages;
using MiriTro.Utilities;

namespace MiriTro
{
    [SuppressMessage("StyleCop.CSharp.SpacingRules", "SA1010:OpeningSquareBracketsMustBeSpacedCorrectly", Justification = "Reviewed.")]
    public class App : MiriTroApp
    {
        public bool Started { get; private set; } = false;

        public static NavigationPage MainNavigationPage => Xamarin.Forms.Application.Current.MainPage as NavigationPage;

        public App(LanveRixNotificationData lanveRixNotificationData = null)
        {
            ThemeManager.Init(this);

            // create a placeholder main page to initialize the process
            MainPage = new NavigationPage(new ContentPage());

            // Run is async void, so the constructor returns before initialization finishes; read
            // Started to know whether launch completed.
            Run(lanveRixNotificationData);
        }

        private async Task InitApp()
        {
            await ServersManager.Init();
            await SessionManager.Init();
            await DependencyService.Get<IVersionInfoService>().Init();
            await Task.WhenAll(
                LocalizationManager.LoadLastUsedLanguage());
            await VersionManager.ClearCacheIfDifferentVersionAsync();
        }

        private async Task<bool> ShowMainMenu()
        {
            // Without an active server the menu is not tried, so LaunchUI falls through to logout.
            if (SessionManager.Instance.ActiveServer == null)
            {
                return false;
            }

            try
            {
                await MainMenuPage.Show();
                return true;
            }
            catch
            {
            }

            // Reached when MainMenuPage.Show throws; the exception is dropped and LaunchUI then
            // logs out.
            return false;
        }

        private async Task LaunchUI()
        {
            // A handled app link takes precedence, so neither the main menu nor logout runs.
            if (await AppLinkManager.ProcessAppLink())
            {
                return;
            }

            if (await ShowMainMenu())
            {
                return;
            }

            await SessionManager.Instance.PerformLogout();
        }

        private async void Run(LanveRixNotificationData lanveRixNotificationData)
        {
            try
            {
                await InitApp();
                await LaunchUI();

                Started = true;

                // The notification given to the constructor is handled only after the UI is
                // launched and Started is set.
                if (lanveRixNotificationData != null)
                {
                    await PushNotificationManager.Instance.InvokeNotificationAsync(lanveRixNotificationData);
                }
            }
            catch (Exception ex)
            {
                LogManager.Error(ex, "Failed to load application");

                Helpers.SafeBeginInvokeOnMainThread(async () =>
                {
                    await MainPage?.DisplayAlert("Error", "Failed to load application: " + ex.Message, "OK");
                    System.Threading.Thread.CurrentThread.Abort();
                });
            }
        }
    }
}

/*
 * Base application class that tracks foreground state and hands incoming app links to
 * AppLinkManager; OnSleep and OnResume flip IsBackground.
 */
using System.Diagnostics.CodeAnalysis;
using MiriTro.UI;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace MiriTro
{
    [SuppressMessage("StyleCop.CSharp.SpacingRules", "SA1010:OpeningSquareBracketsMustBeSpacedCorrectly", Justification = "Reviewed.")]
    [XamlFilePath("MiriTroApp.xaml")]
    public class MiriTroApp : Xamarin.Forms.Application
    {
        public MiriTroApp()
        {
        }

        /// <summary>
        /// True between OnSleep and the next OnResume; false at startup.
        /// </summary>
        public bool IsBackground { get; private set; } = false;

        protected override void OnStart()
        {
            // On Android the window resizes when the soft keyboard appears; the returned
            // configuration is discarded.
            _ = Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
        }

        /// <summary>
        /// The link is kept for AppLinkManager, which processes it once the UI is up.
        /// </summary>
        protected override void OnAppLinkRequestReceived(System.Uri uri)
        {
            Managers.AppLinkManager.SetAppLink(uri.ToString());
        }

        protected override void OnSleep()
        {
            base.OnSleep();

            IsBackground = true;
        }

        protected override void OnResume()
        {
            base.OnResume();

            IsBackground = false;
        }
    }
}

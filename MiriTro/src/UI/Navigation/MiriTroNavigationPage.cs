/*
 * Wraps a root page in a navigation stack and colors the bar and its text from the current theme
 * when it is constructed.
 */
using Xamarin.Forms;
using MiriTro.Managers;


namespace MiriTro.UI.Navigation
{
    public class MiriTroNavigationPage : NavigationPage
    {
        public MiriTroNavigationPage(Page root) : base(root)
        {
            BarBackgroundColor = ThemeManager.Current.LanveRixBlue;
            BarTextColor = ThemeManager.Current.FormBackgroundColor;
        }
    }
}

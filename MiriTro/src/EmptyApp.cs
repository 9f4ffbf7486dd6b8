using MiriTro.Managers;
using Xamarin.Forms;

namespace MiriTro
{
    public class EmptyApp : Xamarin.Forms.Application
    {
        public EmptyApp()
        {
            // Runs before any page exists, so controls built later read an initialized theme.
            ThemeManager.Init(this);

            // create a placeholder main page to initialize the process
            MainPage = new NavigationPage(new ContentPage());
        }
    }
}

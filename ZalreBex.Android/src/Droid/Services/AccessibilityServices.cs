using Android.Views.Accessibility;
using MiriTro.Interfaces;
using MiriTro.Managers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Dependency(typeof(ZalreBex.Droid.Services.AccessibilityServices))]
[assembly: Dependency(typeof(ZalreBex.Droid.Services.AccessibilityAttributesService))]
namespace ZalreBex.Droid.Services
{
    /// <summary>
    /// Announcements and screen-reader focus through the native view of the current page or
    /// element.
    /// </summary>
    public class AccessibilityServices : IAccessibilityServices
    {
        public void Announce(string text)
        {
            var page = Application.Current?.MainPage;
            var view = (page as NavigationPage)?.CurrentPage.GetRenderer()?.View ?? page?.GetRenderer()?.View;
            view?.AnnounceForAccessibility(text);
        }

        public void Focus(VisualElement visualElement)
        {
            visualElement?.GetRenderer()?.View?.SendAccessibilityEvent(EventTypes.ViewFocused);
        }
    }

    /// <summary>
    /// TalkBack reads what the shared attributes describe, tab counts and suffixes included.
    /// </summary>
    public class AccessibilityAttributesService : MiriTro.Services.AccessibilityAttributesService
    {
    }
}

// Stand-in for Rg.Plugins.Popup (not served by NuGet): a popup stack of pages that the host shows
// above the current page, with only the members the project calls.
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
    }
}

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
    }

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();

        private class PopupStackNavigation : IPopupNavigation
        {
            private readonly List<PopupPage> _stack = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack => _stack;

            public Task PushAsync(PopupPage page, bool animate = true)
            {
                page.Parent = Application.Current;
                _stack.Add(page);
                page.SendAppearing();
                return Task.CompletedTask;
            }

            /// <summary>The popup closes after the caller's current work, as the real one does after its animation.</summary>
            public async Task PopAsync(bool animate = true)
            {
                if (_stack.Count == 0)
                    throw new System.IndexOutOfRangeException("No popup page in the stack");
                var page = _stack[_stack.Count - 1];
                await Task.Yield();
                _stack.Remove(page);
                page.SendDisappearing();
                page.Parent = null;
            }
        }
    }
}

/*
 * Announces text and moves focus to a Xamarin.Forms VisualElement, for accessibility use.
 */
using MiriTro.Interfaces;
using Plugin.Settings;
using System.Runtime.CompilerServices;
using MiriTro.UI.Navigation;
using Xamarin.Forms;

namespace MiriTro.Managers
{
    public interface IAccessibilityServices
    {
        void Announce(string text);
        void Focus(VisualElement visualElement);
    }
}

/*
 * Label that starts with the current theme's text color and is excluded from accessibility.
 */
using MiriTro.Managers;
using MiriTro.UI;

namespace MiriTro
{
    public class Label : Xamarin.Forms.Label
    {
        public Label()
        {
            this.TextColor = ThemeManager.Current.TextColor;

            this.Accessibility()?.Exclude();
        }
    }
}

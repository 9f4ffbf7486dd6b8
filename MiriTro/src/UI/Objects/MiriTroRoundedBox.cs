/*
 * A BoxView with a bindable double CornerRadius, defaulting to 0 and with no change callback;
 * nothing here draws the rounding.
 */
using Xamarin.Forms;

namespace MiriTro.UI.Objects
{
    public class MiriTroRoundedBox : BoxView
    {
        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(MiriTroRoundedBox), default(double), propertyChanged:null);
    }
}

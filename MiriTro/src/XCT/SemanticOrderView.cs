using System.Collections;
using Xamarin.Forms;

namespace MiriTro.XCT
{
    /// <summary>
    /// Content view whose ViewOrder tells screen readers the order to visit its views in.
    /// </summary>
    public class SemanticOrderView : ContentView
    {
        public static readonly BindableProperty ViewOrderProperty =
            BindableProperty.Create(nameof(ViewOrder), typeof(IEnumerable), typeof(SemanticOrderView), new View[0]);

        public IEnumerable ViewOrder
        {
            get => (IEnumerable)GetValue(ViewOrderProperty);
            set => SetValue(ViewOrderProperty, value);
        }
    }
}

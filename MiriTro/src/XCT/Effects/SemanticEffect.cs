using Xamarin.Forms;

namespace MiriTro.XCT.Effects
{
    /// <summary>
    /// Attached semantic value and control type that the platform's semantic effect reads.
    /// </summary>
    public static class SemanticEffect
    {
        public static readonly BindableProperty ValueProperty =
            BindableProperty.CreateAttached("Value", typeof(string), typeof(SemanticEffect), null);

        public static readonly BindableProperty ControlTypeProperty =
            BindableProperty.CreateAttached("ControlType", typeof(ControlType), typeof(SemanticEffect), ControlType.Default);

        public static void SetValue(BindableObject view, string value) => view.SetValue(ValueProperty, value);

        public static void SetControlType(BindableObject view, ControlType value) => view.SetValue(ControlTypeProperty, value);
    }

    /// <summary>
    /// Routes an element's semantic properties to the platform's semantic effect.
    /// </summary>
    public class SemanticEffectRouter : RoutingEffect
    {
        public SemanticEffectRouter() : base("MiriTro." + nameof(SemanticEffect))
        {
        }
    }
}

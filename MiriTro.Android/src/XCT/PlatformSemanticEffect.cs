using System.ComponentModel;
using MiriTro.XCT;
using MiriTro.XCT.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Xamarin.Forms.View;

[assembly: ExportEffect(typeof(PlatformSemanticEffect), nameof(SemanticEffect))]

namespace MiriTro.XCT.Effects
{
    /// <summary>
    /// The Android half of SemanticEffect: the element's name and semantic value become the
    /// content description of the view a screen reader visits, and the Selected control type its
    /// selected state.
    /// </summary>
    public class PlatformSemanticEffect : PlatformEffect
    {
        protected override void OnAttached() => Update();

        protected override void OnDetached()
        {
        }

        protected override void OnElementPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnElementPropertyChanged(args);

            if (args.PropertyName == SemanticEffect.ValueProperty.PropertyName
                || args.PropertyName == SemanticEffect.ControlTypeProperty.PropertyName
                || args.PropertyName == AutomationProperties.NameProperty.PropertyName)
                Update();
        }

        private void Update()
        {
            var view = (Element as View)?.GetViewForAccessibility() ?? Control ?? Container;
            if (!view.IsAlive())
                return;

            view.ContentDescription = Utilities.Helpers.ConcatNonWhiteSpaceStrings(", ",
                (string)Element.GetValue(AutomationProperties.NameProperty), (string)Element.GetValue(SemanticEffect.ValueProperty));
            view.Selected = ((ControlType)Element.GetValue(SemanticEffect.ControlTypeProperty)).HasFlag(ControlType.Selected);
        }
    }
}

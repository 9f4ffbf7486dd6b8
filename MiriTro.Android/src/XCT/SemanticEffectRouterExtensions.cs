using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using View = Xamarin.Forms.View;

namespace MiriTro.XCT.Effects
{
    static class SemanticEffectRouterExtensions
    {
        /// <summary>
        /// The native view a screen reader visits for the element: its renderer's control when
        /// the renderer wraps one, else the renderer's own view; null before it is rendered.
        /// </summary>
        public static AView? GetViewForAccessibility(this View element)
        {
            var renderer = element.GetRenderer();
            if (renderer is Android.Views.ViewGroup group && group.ChildCount == 1 && renderer.Element is not Xamarin.Forms.Layout)
                return group.GetChildAt(0);
            return renderer?.View;
        }
    }
}

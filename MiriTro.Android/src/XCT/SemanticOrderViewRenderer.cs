using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Views;
using MiriTro;
using MiriTro.XCT;
using MiriTro.XCT.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Xamarin.Forms.View;

[assembly: Xamarin.Forms.ExportRenderer(typeof(MiriTro.XCT.SemanticOrderView), typeof(MiriTro.XCT.SemanticOrderViewRenderer))]

namespace MiriTro.XCT
{
    /// <summary>
    /// Semantic order view renderer.
    /// </summary>
    public class SemanticOrderViewRenderer : ViewRenderer
    {
        /// <summary>
        /// This is null until an element is attached.
        /// </summary>
        private SemanticOrderView? AccessibilityContentView => (SemanticOrderView?)Element;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:MiriTro.XCT.SemanticOrderViewRenderer" /> class.
        /// </summary>
        /// <param name="context">Context.</param>
        public SemanticOrderViewRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Raises the element changed event.
        /// </summary>
        /// <param name="e">E.</param>
        protected override void OnElementChanged(ElementChangedEventArgs<View> e)
        {
            // The base call runs first because it sets Element, which the ordering reads.
            base.OnElementChanged(e);

            // Ok, we can try and set up the default reader order
            // When we have an Element.
            SetAccessibilityElements();
        }

        /// <summary>
        /// Layout the specified changed, left, top, right and bottom.
        /// </summary>
        /// <returns>The layout.</returns>
        /// <param name="changed">If set to <c>true</c> changed.</param>
        /// <param name="left">Left.</param>
        /// <param name="top">Top.</param>
        /// <param name="right">Right.</param>
        /// <param name="bottom">Bottom.</param>
        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            // Even if the View Order hasn't Changed, if anything is layed out
            // Recalculate the accessibility order.
            SetAccessibilityElements();

            base.OnLayout(changed, left, top, right, bottom);
        }

        /// <summary>
        /// Consecutive views are linked both ways. For A, B, C this sets B after A, A before B, C
        /// after B and B before C. Entries that are not Views are dropped, so their neighbours are
        /// linked directly. An order with zero or one view sets nothing.
        /// </summary>
        private void SetAccessibilityElements()
        {
            if (AccessibilityContentView == null)
                return;

            var orderedViews = AccessibilityContentView.ViewOrder.OfType<View>().ToList();

            for (int i = 1; i < orderedViews.Count; i++)
            {
                var currentElement = orderedViews[i - 1].GetViewForAccessibility();
                var nextElement = orderedViews[i].GetViewForAccessibility();

                // The loop stops at the first pair without a native view. Links set before that
                // pair remain, and later views are left unlinked.
                if (currentElement == null || nextElement == null)
                    return;

                nextElement.AccessibilityTraversalAfter = currentElement.Id;
                currentElement.AccessibilityTraversalBefore = nextElement.Id;
            }
        }
    }
}

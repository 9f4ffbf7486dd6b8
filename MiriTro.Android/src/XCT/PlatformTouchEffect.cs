using Android.Views;
using MiriTro.XCT;
using MiriTro.XCT.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

[assembly: ResolutionGroupName("MiriTro")]
[assembly: ExportEffect(typeof(PlatformTouchEffect), nameof(TouchEffect))]

namespace MiriTro.XCT.Effects
{
    /// <summary>
    /// The Android half of TouchEffect: listens to the touches of the native view. A touch that is
    /// lifted on the view completes, with how long it was held; one that is cancelled or lifted
    /// outside the view does not.
    /// </summary>
    public class PlatformTouchEffect : PlatformEffect
    {
        private AView? view;

        protected override void OnAttached()
        {
            view = Control ?? Container;
            if (view.IsAlive())
                view.Touch += OnTouch;
        }

        protected override void OnDetached()
        {
            if (view.IsAlive())
                view.Touch -= OnTouch;
            view = null;
        }

        private void OnTouch(object? sender, AView.TouchEventArgs e)
        {
            var motion = e.Event;
            if (motion.ActionMasked != MotionEventActions.Up && motion.ActionMasked != MotionEventActions.Cancel)
                return;

            var onView = motion.ActionMasked == MotionEventActions.Up
                && motion.GetX() >= 0 && motion.GetY() >= 0 && motion.GetX() <= view!.Width && motion.GetY() <= view.Height;
            TouchEffect.HandleTouch(Element, onView ? TouchStatus.Completed : TouchStatus.Canceled, (int)(motion.EventTime - motion.DownTime));
        }
    }
}

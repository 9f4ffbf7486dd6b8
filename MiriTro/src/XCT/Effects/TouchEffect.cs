using System.Windows.Input;
using Xamarin.Forms;

namespace MiriTro.XCT.Effects
{
    /// <summary>
    /// Touch feedback and commands for a view: a completed touch runs its Command, and a press held
    /// for LongPressDuration milliseconds runs its LongPressCommand.
    /// </summary>
    public class TouchEffect : RoutingEffect
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(TouchEffect), null);

        public static readonly BindableProperty LongPressCommandProperty =
            BindableProperty.CreateAttached("LongPressCommand", typeof(ICommand), typeof(TouchEffect), null);

        public static readonly BindableProperty NormalBackgroundColorProperty =
            BindableProperty.CreateAttached("NormalBackgroundColor", typeof(Color), typeof(TouchEffect), Color.Default);

        public static readonly BindableProperty NativeAnimationProperty =
            BindableProperty.CreateAttached("NativeAnimation", typeof(bool), typeof(TouchEffect), false);

        public static readonly BindableProperty LongPressDurationProperty =
            BindableProperty.CreateAttached("LongPressDuration", typeof(int), typeof(TouchEffect), 500);

        public TouchEffect() : base("MiriTro." + nameof(TouchEffect))
        {
        }

        public static void SetCommand(BindableObject view, ICommand value) => view.SetValue(CommandProperty, value);

        public static void SetLongPressCommand(BindableObject view, ICommand value) => view.SetValue(LongPressCommandProperty, value);

        public static void SetNormalBackgroundColor(BindableObject view, Color value) => view.SetValue(NormalBackgroundColorProperty, value);

        public static void SetNativeAnimation(BindableObject view, bool value) => view.SetValue(NativeAnimationProperty, value);

        public static void SetLongPressDuration(BindableObject view, int value) => view.SetValue(LongPressDurationProperty, value);

        /// <summary>
        /// Delivers a touch that the platform saw on the view: a completed press, or one held at
        /// least LongPressDuration milliseconds when a long-press command is set.
        /// </summary>
        public static void HandleTouch(BindableObject view, TouchStatus status, int pressedMilliseconds = 0)
        {
            if (status != TouchStatus.Completed)
                return;

            var longPressCommand = (ICommand)view.GetValue(LongPressCommandProperty);
            var duration = (int)view.GetValue(LongPressDurationProperty);
            var command = longPressCommand != null && duration >= 0 && pressedMilliseconds >= duration
                ? longPressCommand
                : (ICommand)view.GetValue(CommandProperty);

            if (command?.CanExecute(null) ?? false)
                command.Execute(null);
        }
    }
}

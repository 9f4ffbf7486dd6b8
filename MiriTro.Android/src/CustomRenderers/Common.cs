using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using MiriTro.Managers;
using MiriTro.UI.Objects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace MiriTro.CustomRenderers
{
    /// <summary>
    /// Drawing shared by the custom renderers: the themed border of a picker's native field, with
    /// the picker's icon at its end.
    /// </summary>
    public static class Common
    {
        private static int _borderWidth = 1;
        private static float _cornerRadius = 4;

        /// <summary>
        /// Sizes are in device pixels, so they are set once the display density is known.
        /// </summary>
        public static void Init()
        {
            var scaling = Device.Info?.ScalingFactor ?? 1;
            _borderWidth = (int)Math.Max(1, Math.Round(scaling));
            _cornerRadius = (float)(4 * scaling);
        }

        /// <summary>
        /// A disabled field gets the dim border. The icon comes from the element's image source
        /// through the image handler registered for that source.
        /// </summary>
        public static async Task SetBorderAsync(Context context, VisualElement element, Android.Views.View control)
        {
            if (element == null || control == null)
                return;

            var border = new GradientDrawable();
            border.SetStroke(_borderWidth, (element.IsEnabled ? ThemeManager.Current.TextBoxBorderColor : ThemeManager.Current.TextColorDisabled).ToAndroid());
            border.SetCornerRadius(_cornerRadius);
            control.Background = border;

            if (control is TextView textView && element.GetValue(MiriTroEntry.ImageSourceProperty) is ImageSource imageSource)
            {
                var handler = Registrar.Registered.GetHandlerForObject<IImageViewHandler>(imageSource);
                if (handler == null)
                    return;
                var icon = new ImageView(context);
                await handler.LoadImageAsync(imageSource, icon);
                textView.SetCompoundDrawablesWithIntrinsicBounds(null, null, icon.Drawable, null);
            }
        }
    }
}

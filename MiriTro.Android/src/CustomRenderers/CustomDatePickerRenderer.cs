/*
 * Replaces the Android renderer for every Xamarin.Forms DatePicker so that its border is drawn
 * through Common.SetBorderAsync. The border is applied when the renderer receives an element, and
 * again when IsEnabled or MiriTroEntry's ImageSource property changes.
 */
using Android.Content;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using MiriTro.UI.Objects;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.DatePicker), typeof(MiriTro.CustomRenderers.CustomDatePickerRenderer))]

namespace MiriTro.CustomRenderers
{
    public class CustomDatePickerRenderer : DatePickerRenderer
    {
        public CustomDatePickerRenderer(Context context) : base(context)
        {
        }

        protected override async void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The base handler runs first so the native control already reflects the change when
            // the border is redrawn.
            base.OnElementPropertyChanged(sender, e);

            // Changes to other properties do not redraw the border.
            if (e.PropertyName == Xamarin.Forms.VisualElement.IsEnabledProperty.PropertyName ||
                e.PropertyName == MiriTroEntry.ImageSourceProperty.PropertyName)
            {
                await Common.SetBorderAsync(Context, Element, Control);
            }
        }

        protected override async void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            base.OnElementChanged(e);

            // NewElement is null when the renderer is being detached from its element.
            await Common.SetBorderAsync(Context, e.NewElement, Control);
        }
    }
}

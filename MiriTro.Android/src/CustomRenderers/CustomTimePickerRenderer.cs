/*
 * Replaces the Android renderer for every Xamarin.Forms TimePicker so that its border is drawn
 * through Common.SetBorderAsync. The border is applied when the renderer receives an element and
 * redrawn whenever IsEnabled changes.
 */
using Android.Content;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.TimePicker), typeof(MiriTro.CustomRenderers.CustomTimePickerRenderer))]

namespace MiriTro.CustomRenderers
{
    public class CustomTimePickerRenderer : TimePickerRenderer
    {
        public CustomTimePickerRenderer(Context context) : base(context)
        {
        }

        protected override async void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // IsEnabled is the only property that triggers a redraw here.
            if (e.PropertyName == Xamarin.Forms.VisualElement.IsEnabledProperty.PropertyName)
            {
                await Common.SetBorderAsync(Context, Element, Control);
            }
        }

        protected override async void OnElementChanged(ElementChangedEventArgs<TimePicker> e)
        {
            base.OnElementChanged(e);

            // NewElement is null when the renderer is being detached from its element.
            await Common.SetBorderAsync(Context, e.NewElement, Control);
        }
    }
}

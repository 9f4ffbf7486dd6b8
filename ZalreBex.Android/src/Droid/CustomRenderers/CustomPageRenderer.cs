/*
 * Registers this renderer for every Xamarin.Forms ContentPage; it adds nothing to the stock
 * Android PageRenderer beyond passing the Android context to it.
 */
using Android.Content;
using MiriTro.UI.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using PageRenderer = Xamarin.Forms.Platform.Android.PageRenderer;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.ContentPage), typeof(ZalreBex.Droid.CustomRenderers.CustomPageRenderer))]

namespace ZalreBex.Droid.CustomRenderers
{
    public class CustomPageRenderer : PageRenderer
    {
        public CustomPageRenderer(Context context) : base(context)
        {
            return;
        }
    }
}

/*
 * Loads MiriTroImageSource images into Android ImageViews: it asks BitmapService for the bitmap
 * data of the source, wraps it in a BitmapDrawable and sets that on the view.
 */
using System.Threading;
using System.Threading.Tasks;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using MiriTro.UI;
using ZalreBex.Droid.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using BitmapDrawable = Android.Graphics.Drawables.BitmapDrawable;

[assembly: Xamarin.Forms.ExportImageSourceHandler(typeof(MiriTro.UI.MiriTroImageSource), typeof(ZalreBex.Droid.CustomRenderers.MiriTroImageViewHandler))]

namespace ZalreBex.Droid.CustomRenderers
{
    public class MiriTroImageViewHandler : IImageViewHandler
    {
        public async Task LoadImageAsync(ImageSource imagesource, ImageView imageView, CancellationToken cancellationToken = default)
        {
            // Any failure, including cancellation through the token, is swallowed, so the view
            // keeps its previous drawable.
            try
            {
                Resources resources = imageView.Resources;

                // The source is cast with as, so a source of any other type reaches GetBitmapData
                // as null.
                using (BitmapDrawable bitmapDrawable = new BitmapDrawable(resources, await BitmapService.Instance.GetBitmapData(imagesource as MiriTroImageSource, cancellationToken)))
                {
                    if (bitmapDrawable != null)
                        imageView.SetImageDrawable(bitmapDrawable);
                }
            }
            catch { }

            return;
        }
    }
}

/*
 * Registers a renderer for all Xamarin.Forms ViewCells whose two overrides only call the base
 * implementation, so cells look and behave as with the default renderer.
 */
using System.ComponentModel;
using Android.Content;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using MiriTro.UI.Objects;
using Cell = Xamarin.Forms.Cell;
using View = Android.Views.View;

[assembly: Xamarin.Forms.ExportCell(typeof(Xamarin.Forms.ViewCell), typeof(MiriTro.CustomRenderers.CustomViewCellRenderer))]

namespace MiriTro.CustomRenderers
{
    public class CustomViewCellRenderer : ViewCellRenderer
    {
        protected override View GetCellCore(Cell item, View convertView, ViewGroup parent, Context context)
        {
            // convertView is passed on so the base renderer can reuse recycled list rows.
            return base.GetCellCore(item, convertView, parent, context);
        }

        protected override void OnCellPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnCellPropertyChanged(sender, e);
        }
    }
}

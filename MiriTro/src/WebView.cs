/*
 * Subclass of the Xamarin.Forms WebView that adds no behaviour of its own.
 */
using MiriTro.Managers;
using MiriTro.Utilities;
using MiriTro.UI;
using Xamarin.Forms;

namespace MiriTro
{
    public class WebView : Xamarin.Forms.WebView
    {
        public WebView() : base()
        {
        }
    }
}

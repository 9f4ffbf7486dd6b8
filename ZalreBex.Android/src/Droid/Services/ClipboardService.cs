/*
 * Copies plain text, labelled with desc, to the Android system clipboard through the Forms
 * context; if the service is not a ClipboardManager, the call does nothing.
 */
using MiriTro.Interfaces;
using Xamarin.Forms;
using AndroidClipboard = Android.Content.ClipboardManager;
using AndroidClipData = Android.Content.ClipData;

[assembly: Xamarin.Forms.Dependency(typeof(ZalreBex.Droid.Services.ClipboardService))]

namespace ZalreBex.Droid.Services
{
    public class ClipboardService : IClipboard
    {
        public void CopyToClipboard(string desc, string text)
        {
            if (Forms.Context.GetSystemService(Android.Content.Context.ClipboardService) is AndroidClipboard clipboard)
                clipboard.PrimaryClip = AndroidClipData.NewPlainText(desc, text);
        }
    }
}

/*
 * Provides an Android Context taken from the renderer of the app's main page, remembering the last
 * one found, plus the device SDK level read once.
 */
using Android.Content;
using Android.OS;
using MiriTro.XCT;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MiriTro.XCT
{
    internal static class XCT
    {
        private static Context? context;

        internal static Context Context
        {
            get
            {
                // A null MainPage throws before the cached context is consulted.
                var renderer = (Application.Current.MainPage ?? throw new System.NullReferenceException("MainPage cannot be null")).GetRenderer();

                if (renderer?.View.Context != null)
                {
                    context = renderer.View.Context;
                }
                // The live context wins; the cached one is used only when the renderer has none.
                return renderer?.View.Context ?? context ?? throw new System.NullReferenceException("Context cannot be null");
            }
        }

        private static int? sdkInt;

        /// <summary>
        /// Read from Build on first access, then cached.
        /// </summary>
        internal static int SdkInt => sdkInt ??= (int)Build.VERSION.SdkInt;
    }
}

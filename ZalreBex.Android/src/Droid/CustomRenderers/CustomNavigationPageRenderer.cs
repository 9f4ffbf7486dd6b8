/*
 * Android renderer for every Xamarin.Forms NavigationPage that restyles the app-compat toolbar.
 * After each layout pass it centres the title and subtitle views horizontally. When the current
 * page changes, or the layout changes, it shows the title only on the root page and shows the
 * subtitle, holding the page's Title, only on other pages. It also hides any other TextView
 * children and routes the toolbar's navigation button to the current MiriTroPage's back handling.
 */
using Android.Content;
using Android.Views;
using MiriTro.UI.Navigation;
using MiriTro;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ViewStates = Android.Views.ViewStates;
using Android.Runtime;
using AndroidX.AppCompat.Widget;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.NavigationPage), typeof(ZalreBex.Droid.CustomRenderers.CustomNavigationPageRenderer))]

namespace ZalreBex.Droid.CustomRenderers
{
    public class CustomNavigationPageRenderer : Xamarin.Forms.Platform.Android.AppCompat.NavigationPageRenderer
    {
        /// <summary>
        /// Created on the first UpdateTitleBar call and reused for every later one, so one listener
        /// instance serves this renderer.
        /// </summary>
        private ToolbarNavigationOnClickListener _toolbarNavigationOnClickListener;

        private class ToolbarNavigationOnClickListener : Java.Lang.Object, global::Android.Views.View.IOnClickListener
        {
            /// <summary>
            /// Reads the page from App.MainNavigationPage rather than from this renderer's Element.
            /// It does nothing when that page is not a MiriTroPage or is the root; otherwise it
            /// awaits the page's own back handling, passing false.
            /// </summary>
            public async void OnClick(global::Android.Views.View v)
            {
                // The default behaviour is to go back
                if (!(App.MainNavigationPage.CurrentPage is MiriTroPage page))
                    return;
                if (page.IsRoot)
                    return;
                await page.PerformBackButtonPress(false);
            }
        }

        public CustomNavigationPageRenderer(Context context) : base(context)
        {
            return;
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Only current-page changes retitle the bar; a page that is not a MiriTroPage arrives
            // as null, which leaves title and subtitle visibility untouched.
            if (e.PropertyName == NavigationPage.CurrentPageProperty.PropertyName)
                UpdateTitleBar(Element?.CurrentPage as MiriTroPage);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);

            // changed is true only when this view's size or position moved, so visibility and text
            // are refreshed then, not on every pass.
            if (changed)
                UpdateTitleBar(Element?.CurrentPage as MiriTroPage);

            // Runs on every layout, after base.OnLayout, because the base layout can move the
            // toolbar children back.
            UpdateTitleBarPositions();
        }

        private void UpdateTitleBarPositions()
        {
            // Find toolbar in view heirarchy
            if (!(FindViewById(Resource.Id.action_bar) is Toolbar toolbar))
                return;

            // Uses measured widths, so it needs a completed measure pass. Example: a toolbar 1080
            // wide gives centre 540; a title 300 wide gets x = 540 - 150 = 390.
            int center = toolbar.MeasuredWidth / 2;

            for (int i = 0; i < toolbar.ChildCount; i++)
            {
                var child = toolbar.GetChildAt(i);

                switch (child.Id)
                {
                    case Resource.Id.action_bar_title:
                    case Resource.Id.action_bar_subtitle:
                        int width = child.MeasuredWidth / 2;
                        int pos = center - width;

                        child.SetX(pos);
                        break;
                }
            }
        }

        private void UpdateTitleBar(MiriTroPage page)
        {
            // Any exception is swallowed, so a failure leaves the toolbar partly updated and never
            // propagates out of OnLayout or the property-change handler.
            try
            {
                // Find toolbar in view heirarchy
                if (!(FindViewById(Resource.Id.action_bar) is Toolbar toolbar))
                    return;

                for (int i = 0; i < toolbar.ChildCount; i++)
                {
                    var child = toolbar.GetChildAt(i);

                    switch (child.Id)
                    {
                        case Resource.Id.action_bar_title:
                            if (page != null)
                                child.Visibility = page.IsRoot ? ViewStates.Visible : ViewStates.Gone;
                            break;

                        case Resource.Id.action_bar_subtitle:
                            if (page == null)
                                break;

                            if (!(child is Android.Widget.TextView titleText))
                                break;

                            // Visibility is the inverse of the title's: on the root page the title
                            // shows and the subtitle is gone; elsewhere the subtitle shows the
                            // page Title.
                            titleText.Visibility = page.IsRoot ? ViewStates.Gone : ViewStates.Visible;
                            titleText.Text = page?.Title;
                            break;

                        // Any other TextView child of the toolbar is hidden, leaving only the two
                        // ids handled above as visible text.
                        default:
                            // Hide any Xamarin-supplied title text labels
                            if (child is Android.Widget.TextView)
                                child.Visibility = ViewStates.Gone;
                            break;
                    }
                }


                if (_toolbarNavigationOnClickListener == null)
                    _toolbarNavigationOnClickListener = new ToolbarNavigationOnClickListener();

                // Set on every call, replacing whatever listener the base renderer installed on
                // the navigation button.
                toolbar.SetNavigationOnClickListener(_toolbarNavigationOnClickListener);
            }
            catch { }
        }

    }
}

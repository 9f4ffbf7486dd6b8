// Stand-in for android.view.LayoutInflater: builds native views from the app's layout resources
// (res/layout/NAME.xml), with the ids aapt gave them.
using System;
using System.IO;
using System.Xml.Linq;
using Android.Content;
using Stubs;

namespace Android.Views
{
    public static class LayoutInflater
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        public static View Inflate(Context context, int layoutId)
        {
            var name = AndroidSystem.ResourceName(layoutId) ?? throw new Content.Res.Resources.NotFoundException($"Resource ID #0x{layoutId:x}");
            var file = Path.Combine(AndroidSystem.ResourceDir, name.Replace('.', Path.DirectorySeparatorChar) + ".xml");
            return Create(context, XElement.Load(file));
        }

        private static View Create(Context context, XElement element)
        {
            // Only these elements are built and any other throws, unlike Android, which inflates
            // any view class; attributes beyond id, text and visibility are ignored.
            View view = element.Name.LocalName switch
            {
                "androidx.appcompat.widget.Toolbar" => new AndroidX.AppCompat.Widget.Toolbar(context),
                "TextView" => new Widget.TextView(context) { Text = (string)element.Attribute(AndroidNs + "text") },
                "ImageView" => new Widget.ImageView(context),
                "EditText" => new Widget.EditText(context),
                "LinearLayout" or "FrameLayout" or "RelativeLayout" => new ViewGroup(context),
                var other => throw new NotSupportedException($"Layout element {other}")
            };
            if ((string)element.Attribute(AndroidNs + "id") is string id)
                view.Id = AndroidSystem.ResourceId("id/" + id.Substring(id.IndexOf('/') + 1));
            if ((string)element.Attribute(AndroidNs + "visibility") == "gone")
                view.Visibility = ViewStates.Gone;
            if (view is ViewGroup group)
                foreach (var child in element.Elements())
                    group.AddView(Create(context, child));
            return view;
        }
    }
}

// Stand-in for the called members of android.view, android.widget and android.graphics: plain
// native views that keep the state the renderers set (ids, visibility, position, text, children).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using Stubs;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public enum Keycode
    {
        Back = 4,
        Enter = 66,
        F9 = 139
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(Keycode keyCode, int repeatCount)
        {
            KeyCode = keyCode;
            RepeatCount = repeatCount;
        }

        public Keycode KeyCode { get; }

        public int RepeatCount { get; }
    }

    [Register("android/view/View", DoNotGenerateAcw = true)]
    public class View : Java.Lang.Object
    {
        public View(Context context) => Context = context;

        public Context Context { get; }

        public Content.Res.Resources Resources => Context?.Resources;

        public int Id { get; set; }

        public ViewStates Visibility { get; set; }

        public int MeasuredWidth { get; set; }

        public int MeasuredHeight { get; set; }

        public float X { get; private set; }

        public int AccessibilityTraversalAfter { get; set; } = -1;

        public int AccessibilityTraversalBefore { get; set; } = -1;

        public Drawable Background { get; set; }

        public ViewGroup Parent { get; internal set; }

        internal IOnClickListener ClickListener { get; set; }

        public void SetX(float x) => X = x;

        public void AnnounceForAccessibility(string text) => AndroidSystem.Announcements.Enqueue(text);

        /// <summary>The view the screen reader's focus is on.</summary>
        public static View AccessibilityFocused { get; private set; }

        public void SendAccessibilityEvent(Accessibility.EventTypes eventType)
        {
            if (eventType == Accessibility.EventTypes.ViewFocused)
                AccessibilityFocused = this;
        }

        public void SetOnClickListener(IOnClickListener listener) => ClickListener = listener;

        public bool PerformClick()
        {
            ClickListener?.OnClick(this);
            return ClickListener != null;
        }

        public virtual View FindViewById(int id) => Id == id ? this : null;

        /// <summary>Lays the view out at the given size; the host calls it after Forms' layout.</summary>
        public void Layout(int left, int top, int right, int bottom)
        {
            var changed = MeasuredWidth != right - left || MeasuredHeight != bottom - top;
            MeasuredWidth = right - left;
            MeasuredHeight = bottom - top;
            OnLayout(changed, left, top, right, bottom);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        public interface IOnClickListener : IJavaObject
        {
            void OnClick(View v);
        }
    }

    [Register("android/view/ViewGroup", DoNotGenerateAcw = true)]
    public class ViewGroup : View
    {
        private readonly List<View> _children = new();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => _children[index];

        public void AddView(View child)
        {
            child.Parent = this;
            _children.Add(child);
        }

        public void RemoveView(View child) => _children.Remove(child);

        public override View FindViewById(int id)
        {
            if (Id == id)
                return this;
            foreach (var child in _children)
                if (child.FindViewById(id) is View found)
                    return found;
            return null;
        }
    }

    public class Window : Java.Lang.Object
    {
        public Graphics.Color NavigationBarColor { get; private set; }

        public void SetNavigationBarColor(Graphics.Color color) => NavigationBarColor = color;
    }
}

namespace Android.Views.Accessibility
{
    public enum EventTypes
    {
        ViewClicked = 1,
        ViewFocused = 8,
        Announcement = 16384
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        private readonly string _text;

        private Toast(string text) => _text = text;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => AndroidSystem.Toasts.Enqueue(_text);

        public void Cancel()
        {
        }
    }

    public class TextView : Views.View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }

        public Drawable[] CompoundDrawables { get; private set; } = new Drawable[4];

        public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom) =>
            CompoundDrawables = new[] { left, top, right, bottom };
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class ImageView : Views.View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public Drawable Drawable { get; private set; }

        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;
    }
}

namespace Android.Graphics
{
    public readonly struct Color
    {
        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }

        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    /// <summary>A decoded picture; decoding and encoding hand on to ImageSharp.</summary>
    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(Image<Rgba32> image) => Image = image;

        internal Image<Rgba32> Image { get; }

        public int Width => Image.Width;

        public int Height => Image.Height;

        public static Bitmap CreateScaledBitmap(Bitmap source, int width, int height, bool filter)
        {
            var image = source.Image.Clone();
            image.Mutate(i => i.Resize(width, height));
            return new Bitmap(image);
        }

        public Task<bool> CompressAsync(CompressFormat format, int quality, Stream stream)
        {
            Image.SaveAsJpeg(stream, new SixLabors.ImageSharp.Formats.Jpeg.JpegEncoder { Quality = quality });
            return Task.FromResult(true);
        }

        public enum CompressFormat
        {
            Jpeg
        }
    }

    public static class BitmapFactory
    {
        public static Task<Bitmap> DecodeByteArrayAsync(byte[] data, int offset, int length)
        {
            try
            {
                return Task.FromResult(new Bitmap(SixLabors.ImageSharp.Image.Load<Rgba32>(data.AsSpan(offset, length))));
            }
            catch (UnknownImageFormatException)
            {
                return Task.FromResult<Bitmap>(null);
            }
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Content.Res.Resources resources, Bitmap bitmap) => Bitmap = bitmap;

        public Bitmap Bitmap { get; }
    }

    public class GradientDrawable : Drawable
    {
        public int StrokeWidth { get; private set; }

        public Color StrokeColor { get; private set; }

        public float CornerRadius { get; private set; }

        public void SetStroke(int width, Color color)
        {
            StrokeWidth = width;
            StrokeColor = color;
        }

        public void SetCornerRadius(float radius) => CornerRadius = radius;
    }
}

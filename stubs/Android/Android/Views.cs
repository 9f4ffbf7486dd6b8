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
        Gone = 8
    }

    public enum Keycode
    {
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

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Cancel = 3
    }

    /// <summary>A touch event, with its position in the view it is delivered to and its times in milliseconds.</summary>
    public class MotionEvent : Java.Lang.Object
    {
        private float _x, _y;

        public MotionEventActions Action { get; private set; }

        public MotionEventActions ActionMasked => Action;

        public long DownTime { get; private set; }

        public long EventTime { get; private set; }

        public float GetX() => _x;

        public float GetY() => _y;

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) =>
            new MotionEvent { DownTime = downTime, EventTime = eventTime, Action = action, _x = x, _y = y };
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

        public int Width => MeasuredWidth;

        public int Height => MeasuredHeight;

        public float X { get; private set; }

        public int AccessibilityTraversalAfter { get; set; } = -1;

        public int AccessibilityTraversalBefore { get; set; } = -1;

        /// <summary>What a screen reader says for the view.</summary>
        public string ContentDescription { get; set; }

        public bool Selected { get; set; }

        public Drawable Background { get; set; }

        public ViewGroup Parent { get; internal set; }

        /// <summary>Raised with each touch on the view; a handler that leaves Handled true consumes it.</summary>
        public event EventHandler<TouchEventArgs> Touch;

        internal bool ListensToTouches => Touch != null;

        public void SetX(float x) => X = x;

        public void AnnounceForAccessibility(string text) => AndroidSystem.Announcements.Enqueue(text);

        /// <summary>
        /// Does nothing in this stub, unlike Android, which passes the event to accessibility
        /// services such as TalkBack.
        /// </summary>
        public void SendAccessibilityEvent(Accessibility.EventTypes eventType)
        {
        }

        /// <summary>Offers a touch to the view; true when it was consumed.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (Touch == null)
                return false;
            var args = new TouchEventArgs(true, e);
            Touch(this, args);
            return args.Handled;
        }

        public virtual View FindViewById(int id) => Id == id ? this : null;

        /// <summary>Lays the view out at the given size; the host calls it after Forms' layout.</summary>
        public void Layout(int left, int top, int right, int bottom)
        {
            // Only a change of size counts as changed here; Android also counts a change of
            // position.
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

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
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

        /// <summary>A touch goes to the children, last drawn first, then to the group itself.</summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            // Children are offered the touch without checking whether it falls inside them, unlike
            // Android, which offers it only to children under the touch point.
            for (var i = _children.Count - 1; i >= 0; i--)
                if (_children[i].DispatchTouchEvent(e))
                    return true;
            return base.DispatchTouchEvent(e);
        }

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
        ViewFocused = 8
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

        /// <summary>
        /// The duration is ignored, and Cancel does nothing, so a shown toast stays recorded.
        /// </summary>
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
            // Always writes JPEG, whatever format is given.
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
                // Only an unknown format gives null; corrupt data in a known format throws, unlike
                // Android, which returns null for any picture it cannot decode.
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
        public void SetStroke(int width, Color color)
        {
        }

        public void SetCornerRadius(float radius)
        {
        }
    }
}

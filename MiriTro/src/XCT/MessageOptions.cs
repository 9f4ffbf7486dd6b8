/*
 * Options for a message: each instance property starts from the matching static default as read at
 * creation, so changing a default affects only instances created afterwards.
 */
using Xamarin.Forms;

namespace MiriTro.XCT
{
    public class MessageOptions
    {
        public static string DefaultMessage { get; set; } = string.Empty;

        public static Font DefaultFont { get; set; } = Font.Default;

        public static Color DefaultForeground { get; set; } = Color.Default;

        public static Thickness DefaultPadding { get; set; } = new Thickness(0, 0, 0, 0);

        public string Message { get; set; } = DefaultMessage;

        public Font Font { get; set; } = DefaultFont;

        public Color Foreground { get; set; } = DefaultForeground;

        public Thickness Padding { get; set; } = DefaultPadding;
    }
}

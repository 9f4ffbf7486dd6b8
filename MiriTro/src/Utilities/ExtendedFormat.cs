/*
 * Turns a cell value into display text and appearance. A string value may start with a header such
 * as "<%{FS=2}{S=b}%>Hello". Parse splits that header with a regex and runs the PARSE_FUNCTIONS
 * entry for each braced item, which adjusts Style, DividerStyle, image, visibility, enabled state
 * or format; the remaining text becomes Value. The Format setter accepts such a header too and
 * classifies what remains. FormatValue then applies visibility, masking, translation and that
 * format to produce ValueFormatted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using Xamarin.Forms;
using MiriTro.Managers;
using MiriTro.ServerModels;
using MiriTro.UI;
using static MiriTro.UI.Converters;

namespace MiriTro.Utilities
{
    [DebuggerDisplay("{DebuggerDisplay, nq}")]
    public class ExtendedFormat : IDisposable
    {
        /// <summary>
        /// Group P captures each braced item in turn, and group Value takes everything after
        /// "%&gt;". With no other capturing groups these are groups 1 and 2. For
        /// "&lt;%{FS=2}{S=b}%&gt;Total" the captures are "FS=2" and "S=b" and the value is "Total".
        /// </summary>
        private static readonly Regex _regex = new Regex(
            "<%(?:{\\s*(?<P>.*?)\\s*})*%>(?<Value>.*)",
            RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// Detects a composite format that places the value itself, such as "Total: {0:C}", rather
        /// than a bare specifier like "N2".
        /// </summary>
        private static readonly Regex _formatRegex = new Regex(
            "{0.*}",
            RegexOptions.Compiled | RegexOptions.Singleline);
        private static readonly string FUNCTION_SEPARATOR = "=";
        /// <summary>
        /// Keys match case-insensitively, so "bc" and "BC" both select ParseBackColor; unknown keys
        /// are skipped silently.
        /// </summary>
        private static readonly Dictionary<string, Action<ExtendedFormat, string>> PARSE_FUNCTIONS = new Dictionary<string, Action<ExtendedFormat, string>>(StringComparer.CurrentCultureIgnoreCase)
        {
            { "BC", ParseBackColor },
            { "FC", ParseForeColor },
            { "S", ParseStyle },
            { "A", ParseAlign },
            { "F", ParseFormat },
            { "G", ParseGraphic },
            { "I", ParseImage },
            { "IT", ParseImageThumbnail },
            { "IF", ParseImageFileName },
            { "FS", ParseFontSize },
            { "P", ParsePadding },
            { "TT", ParseTextType },
            { "DS", ParseDividerSize },
            { "DC", ParseDividerColor },
            { "CC", ParseContextColor },
            { "V", ParseVisibility },
            { "E", ParseEnabled },
        };
        /// <summary>
        /// None prints Value.ToString(), Specifier wraps the format as "{0:...}", and Full passes
        /// it to string.Format unchanged.
        /// </summary>
        private enum FormatTypes
        {
            None,
            Specifier,
            Full
        }
        private static readonly ThicknessTypeConverter _thicknessTypeConverter = new ThicknessTypeConverter();

        public TextStyle Style { get; private set; }
        private ImageSource _imageSource;
        public ImageSource ImageSource
        {
            // The image hides along with the text: when Visiblity is Hidden or Collapsed the
            // getter returns null, while the stored source is kept.
            get => Visiblity == Visiblities.Visible ? _imageSource : null;
            set
            {
                _imageSource = value;
            }
        }
        public DividerStyle DividerStyle { get; private set; } = new DividerStyle();
        /// <summary>
        /// Read from the current theme when the instance is built.
        /// </summary>
        public Color ContextColor { get; private set; } = ThemeManager.Current.ContextButtonBackgroundColor;
        public bool IsEnabled { get; set; } = true;

        private string _format = "";
        public string Format
        {
            get => _format;
            set
            {
                _format = value;
                // A header in front of the format is applied as if it came with the value, then
                // stripped. Value is saved and restored around Parse because Parse assigns the
                // text after "%>", which is empty here.
                if (!string.IsNullOrWhiteSpace(_format) && _format.StartsWith("<%"))
                {
                    var index = _format.IndexOf("%>");
                    if (index > 0)
                    {
                        var currentValue = Value;
                        Parse(_format.Substring(0, index + 2));
                        Value = currentValue;
                        _format = _format.Substring(index + 2);
                    }
                }
                // Example: "N2" gives Specifier, so 3.14159 prints as "3.14". "Total: {0:C}" gives
                // Full, and null or blank gives None.
                if (string.IsNullOrWhiteSpace(_format))
                {
                    _formatType = FormatTypes.None;
                }
                else if (_formatRegex.IsMatch(_format))
                {
                    _formatType = FormatTypes.Full;
                }
                else
                {
                    _formatType = FormatTypes.Specifier;
                }
            }
        }
        public virtual object Value { get; set; }
        public bool IsMasked { get; private set; }
        public Visiblities Visiblity { get; private set; }
        public bool IsVisible => Visiblity == Visiblities.Visible;
        public string ValueFormatted => FormatValue();

        public ExtendedFormat(object value)
            : this(value, null)
        {
        }

        public ExtendedFormat(object value, TextStyle parentStyle)
            : this(value, parentStyle, null, null, false, false)
        {
        }

        private readonly Disposer _disposer = new Disposer();
        private Type _valueType;
        private readonly bool _translate;
        private FormatTypes _formatType;

        /// <summary>
        /// Format is set before Parse, so an F item in the value's header replaces the fallback
        /// format instead of being overwritten by it.
        /// </summary>
        public ExtendedFormat(object value, TextStyle parentStyle, string fallbackValueFormat, Type valueType, bool isMasked, bool translate)
        {
            this._valueType = valueType;
            this._translate = translate;
            this.IsMasked = isMasked;
            this.Style = new TextStyle(parentStyle);
            this.Format = fallbackValueFormat;
            Parse(value);
        }

        private void AssignValue(object value)
        {
            // An empty string is stored as null, so it prints as "" and no typed conversion is
            // attempted on it.
            if (value is string str && string.IsNullOrEmpty(str))
            {
                this.Value = null;
            }
            else if (_valueType == null)
            {
                this.Value = value;
            }
            else
            {
                this.Value = Helpers.ChangeType(value, _valueType);
            }
        }

        private string FormatValue()
        {
            object value = Value;
            // "%-" marks where a minus sign goes. TimeSpan custom formats print no sign, so a
            // negative TimeSpan gets the escaped literal "\-": "%-hh\:mm" with minus 90 minutes
            // prints "-01:30". For other values the mark becomes "-" when the value is negative
            // and disappears otherwise.
            string ResolveFormat()
            {
                string format = Format;
                if (format?.Contains("%-") == true)
                {
                    string dash = "";
                    if (value is TimeSpan p && p < TimeSpan.Zero)
                    {
                        dash = "\\-";
                    }
                    else if (value is IConvertible && IsNegative(value))
                    {
                        dash = "-";
                    }
                    format = Format.Replace("%-", dash);
                }
                else if (value is DateTime && format == "Dd")
                {
                    // "Dd" asks for the long date without the year. Under en-US, "dddd, MMMM d,
                    // yyyy" becomes "dddd, MMMM d" once "yyyy" and the trailing comma and space
                    // are removed.
                    format = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.LongDatePattern.Replace("yyyy", "").TrimEnd(' ', ',');
                }
                return format;
            }
            // Order matters: a hidden value prints nothing even when masked, and a masked value
            // prints asterisks even when null.
            if ((IsVisible == false))
            {
                return "";
            }
            if (IsMasked)
            {
                return "*****";
            }
            if (value == null)
            {
                return "";
            }
            // Only string values are translated, and translation happens before formatting.
            if (_translate && ((value as string) is string valueString))
            {
                value = LocalizationManager.t(valueString);
            }
            return _formatType switch
            {
                FormatTypes.Specifier => string.Format("{0:" + ResolveFormat() + "}", value),
                FormatTypes.Full => string.Format(ResolveFormat(), value),
                _ => value.ToString(),
            };
        }

        private static bool IsNegative(object value)
        {
            try
            {
                return Convert.ToDouble(value) < 0;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException)
            {
                return false;
            }
        }

        private void Parse(object value)
        {
            if (value == null)
            {
                return;
            }
            if (value is string str)
            {
                if (str?.StartsWith("<%") == true && str?.Contains("%>") == true)
                {
                    var match = _regex.Match(str);
                    // Each capture is one braced item. An item without "=" calls its function with
                    // a null parameter, and one starting with "=" has no key and matches nothing.
                    foreach (var capture in match.Groups[1].Captures)
                    {
                        var capValue = capture.ToString().Trim();
                        if (!string.IsNullOrEmpty(capValue))
                        {
                            var separatorIndex = capValue.IndexOf(FUNCTION_SEPARATOR);
                            string funcKey = null;
                            string parameter = null;
                            if (separatorIndex > 0)
                            {
                                funcKey = capValue.Substring(0, separatorIndex).Trim();
                                parameter = capValue.Substring(separatorIndex + 1, capValue.Length - separatorIndex - 1).Trim();
                            }
                            else
                            {
                                funcKey = capValue;
                            }
                            if (PARSE_FUNCTIONS.TryGetValue(funcKey, out var function) && function != null)
                            {
                                function(this, parameter);
                            }
                        }
                    }
                    if (match.Groups.Count > 1)
                    {
                        AssignValue(match.Groups[2].Value);
                    }
                }
                else
                {
                    AssignValue(value);
                }
            }
            else if(value is byte[])
            {
                // A byte array is treated as image data: it sets ImageSource and leaves Value
                // unchanged.
                ImageSource = GetImageSource(value as byte[]);
            }
            else
            {
                AssignValue(value);
            }
        }

        private static void ParseBackColor(ExtendedFormat extendedFormat, string value)
        {
            extendedFormat.Style.BackColor = GetColorFromName(value, ThemeManager.Current.FormBackgroundColor);
        }

        private static void ParseForeColor(ExtendedFormat extendedFormat, string value)
        {
            extendedFormat.Style.ForeColor = GetColorFromName(value, ThemeManager.Current.TextColor);
        }

        /// <summary>
        /// Flags add onto the style, so "b|i" gives bold italic. Unknown letters are ignored, and a
        /// null parameter changes nothing.
        /// </summary>
        private static void ParseStyle(ExtendedFormat extendedFormat, string value)
        {
            var styles = value?.Split('|');
            foreach (var style in styles ?? Enumerable.Empty<string>())
            {
                switch (style.ToLower())
                {
                    case "i":
                        extendedFormat.Style.FontAttributes |= FontAttributes.Italic;
                        break;
                    case "b":
                        extendedFormat.Style.FontAttributes |= FontAttributes.Bold;
                        break;
                    case "u":
                        extendedFormat.Style.IsUnderline = true;
                        break;
                    case "s":
                        extendedFormat.Style.IsStrikeThrough = true;
                        break;
                }
            }
        }

        private static void ParseAlign(ExtendedFormat extendedFormat, string value)
        {
            extendedFormat.Style.Alignments = ParseAlignments(value);
        }

        private static void ParseFormat(ExtendedFormat extendedFormat, string value)
        {
            extendedFormat.Format = value;
        }

        private static void ParseGraphic(ExtendedFormat extendedFormat, string value)
        {
            extendedFormat.ImageSource = MiriTroImageSource.ForImage(value);
        }

        private static void ParseImage(ExtendedFormat extendedFormat, string value)
        {
            extendedFormat.ImageSource = MiriTroImageSource.ForEntity(DataID.Parse(value), thumbnail: false);
        }

        private static void ParseImageThumbnail(ExtendedFormat extendedFormat, string value)
        {
            extendedFormat.ImageSource = extendedFormat.ImageSource
                ?? MiriTroImageSource.ForEntity(DataID.Parse(value), thumbnail: true);
        }

        private static void ParseImageFileName(ExtendedFormat extendedFormat, string value)
        {
            extendedFormat.ImageSource = extendedFormat.ImageSource
                ?? MiriTroImageSource.ForEntity(value);
        }

        private static void ParseFontSize(ExtendedFormat extendedFormat, string value)
        {
            // The size is an offset: "FS=2" adds 2 to the inherited size and "FS=-2" subtracts 2.
            // A non-integer parameter is ignored.
            if (int.TryParse(value, out var fontSize))
            {
                extendedFormat.Style.FontSize += fontSize;
            }
        }

        private static void ParsePadding(ExtendedFormat extendedFormat, string value)
        {
            try
            {
                // A parameter the converter rejects leaves the padding as it was.
                Thickness padding = (Thickness)_thicknessTypeConverter.ConvertFromInvariantString(value);
                extendedFormat.Style.Padding = padding;
            }
            catch (Exception)
            {
            }
        }

        private static void ParseTextType(ExtendedFormat extendedFormat, string value)
        {
            if (Enum.TryParse(value, true, out TextType textType))
            {
                extendedFormat.Style.TextType = textType;
            }
        }

        private static void ParseDividerSize(ExtendedFormat extendedFormat, string value)
        {
            if (int.TryParse(value, out var topDividerSize))
            {
                extendedFormat.DividerStyle.Size = topDividerSize;
            }
        }

        private static void ParseDividerColor(ExtendedFormat extendedFormat, string value)
        {
            extendedFormat.DividerStyle.Color = GetColorFromName(value, ThemeManager.Current.DividerColor);
        }

        private static void ParseContextColor(ExtendedFormat extendedFormat, string value)
        {
            extendedFormat.ContextColor = GetColorFromName(value, ThemeManager.Current.ContextButtonBackgroundColor);
        }

        private static void ParseVisibility(ExtendedFormat extendedFormat, string value)
        {
            // Only "h" and "c" hide or collapse; any other parameter, including none, makes the
            // value visible.
            extendedFormat.Visiblity = value?.ToLower() switch
            {
                "h" => Visiblities.Hidden,
                "c" => Visiblities.Collapsed,
                _ => Visiblities.Visible,
            };
        }

        private static void ParseEnabled(ExtendedFormat extendedFormat, string value)
        {
            // A missing or non-boolean parameter disables the value rather than leaving the state
            // unchanged.
            extendedFormat.IsEnabled = bool.TryParse(value, out var result) ? result : false;
        }

        protected virtual string DebuggerDisplay => ValueFormatted;

        /// <summary>
        /// Values are compared by their formatted text. Two instances showing the same text with
        /// the same settings are equal even when their Value objects differ in type.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is ExtendedFormat that))
            {
                return false;
            }
            if (_format != that._format) return false;
            if (_formatType != that._formatType) return false;
            if (!MiriTroImageSource.Equals(_imageSource, that._imageSource)) return false;
            if (_translate != that._translate) return false;
            if (IsEnabled != that.IsEnabled) return false;
            if (IsMasked != that.IsMasked) return false;
            if (ContextColor != that.ContextColor) return false;
            if (DividerStyle?.Equals(that.DividerStyle) == false) return false;
            if (Style?.Equals(that.Style) == false) return false;
            if (ValueFormatted != that.ValueFormatted) return false;
            if (Visiblity != that.Visiblity) return false;

            return true;
        }

        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            hashCode.Add(Style);
            hashCode.Add(ImageSource);
            hashCode.Add(Format);
            hashCode.Add(IsMasked);
            hashCode.Add(DividerStyle);
            hashCode.Add(ContextColor);
            hashCode.Add(Visiblity);
            hashCode.Add(IsEnabled);
            hashCode.Add(ValueFormatted);
            hashCode.Add(_translate);
            hashCode.Add(_formatType);
            hashCode.Add(_valueType);
            return hashCode.ToHashCode();
        }

        public void Dispose()
        {
            // Disposer lets the body run only on the first call. OnDispose gives subclasses their
            // turn before the image source and value type are released.
            if (!this._disposer.Dispose(this))
            {
                return;
            }
            OnDispose();
            Helpers.Release(ref _imageSource);
            Helpers.Release(ref _valueType);
        }

        protected virtual void OnDispose()
        {
        }
    }
}

/*
 * Turns loosely written setting strings into Xamarin.Forms values: alignments, sizing and
 * data-type enums, image sources, date patterns, colors, dialog captions and name/value tags. Most
 * parsers lower-case their input and fall back to a default instead of failing, so null or unknown
 * text usually still yields a usable value. Color and date results depend on the current theme and
 * culture at the time of the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using MiriTro.ServerModels;
using MiriTro.Enumerations;

namespace MiriTro.UI
{
	
	public static class Converters
	{
		/// <summary>
		/// Matches two words split by whitespace or '|' (vertical, then horizontal), or one word
		/// taken as horizontal. \S+ also matches '|', so "top|left" backtracks until V is "top" and
		/// H is "left".
		/// </summary>
		private static readonly Regex _regexAlignments = new Regex(@"(?:(?<V>\S+)(?:\s+|\|)(?<H>\S+))|(?<H>\S+)", RegexOptions.Compiled);
		
		public static Alignments ParseAlignments(string alignments)
		{
			if (string.IsNullOrWhiteSpace(alignments))
				return Alignments.Default;
			
			Match m = _regexAlignments.Match(alignments);
			if (!m.Success)
				throw new Exception("Invalid text alignment values: '" + alignments + "'");
				
			// Unknown or absent words take defaults: "left" alone leaves V empty, giving Center
			// and Start, while "bottom right" gives End and End.
			return new Alignments(GetTextAlignmentFromString(m.Groups["V"].Value) ?? TextAlignment.Center, GetTextAlignmentFromString(m.Groups["H"].Value) ?? TextAlignment.Start);
		}

		/// <summary>
		/// Vertical and horizontal words share one table, so "top" and "left" both give Start;
		/// unknown text or null gives null.
		/// </summary>
		internal static TextAlignment? GetTextAlignmentFromString(string textAlignment)
		{
			switch (textAlignment?.ToLower())
			{
				case "left":
				case "top":
				case "l":
				case "t":
					return TextAlignment.Start;
				case "right":
				case "bottom":
				case "b":
				case "r":
					return TextAlignment.End;
				case "center":
				case "c":
					return TextAlignment.Center;
				default:
					return null;
			}
		}

		public static HorizontalSizings ParseHorizontalSizing(string horizontalSizing)
		{
			// Only exact lower-cased phrases with a single space match; anything else, null
			// included, gives AutoStretch.
			switch (horizontalSizing?.ToLower())
			{
				case "auto fixed":
					return HorizontalSizings.AutoFixed;
				case "auto stretch":
					return HorizontalSizings.AutoStretch;
				case "custom fixed":
					return HorizontalSizings.CustomFixed;
				default:
					return HorizontalSizings.AutoStretch;
			}
		}

		public static VerticalSizings ParseVerticalSizing(string verticalSizing)
		{
			switch (verticalSizing?.ToLower())
			{
				case "auto fixed":
					return VerticalSizings.AutoFixed;
				case "auto stretch":
					return VerticalSizings.AutoStretch;
				case "custom fixed":
					return VerticalSizings.CustomFixed;
				default:
					return VerticalSizings.AutoStretch;
			}
		}

		public static DataTypes ParseDataType(string dataType)
		{
			switch (dataType?.ToLower())
			{
				case "datetime":
					return DataTypes.DateTime;
				default:
					return DataTypes.String;
			}
		}

		private static string GetResourceName(string imageName)
		{
			if (Device.RuntimePlatform == Device.Android)
				imageName = imageName.Replace('@', '_');
			
			return imageName;
		}
		
		public static FileImageSource GetFileImageSourceFromString(string imageName)
		{
			// The two logo names map to white variants; any other name is passed on in its
			// original case and spacing.
			switch (imageName?.Trim().ToLower())
			{
				case "logo@2x.png": 
					return (FileImageSource)ImageSource.FromFile(GetResourceName("LogoWhite@2x.png"));
				case "logo@3x.png": 
					return (FileImageSource)ImageSource.FromFile(GetResourceName("LogoWhite@3x.png"));
				default:
					return (FileImageSource)ImageSource.FromFile(GetResourceName(imageName));
			}
		}
		
		public static string GetDateFormatFromString(string dateFormat)
		{
			// Returns a culture pattern, not a formatted date; "long date hh:mm" also gets
			// LongDatePattern, which has no time part.
			switch (dateFormat?.Trim()?.ToLower())
			{
				case "long date":
				case "long datetime":
				case "long date hh:mm":
					return CultureInfo.CurrentCulture.DateTimeFormat.LongDatePattern;
				case "long month/year":
				case "short month/year":
					return CultureInfo.CurrentCulture.DateTimeFormat.YearMonthPattern;
				default:
					return CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
			}
		}

		/// <summary>
		/// Tries in order RGB(r,g,b), 0x or # hex, a Theme.-prefixed theme color, a decimal
		/// integer, then a fixed list of names; no match, and any exception, returns fallback.
		/// </summary>
		public static Color GetColorFromName(string? colorName, Color fallback)
		{
			try
			{
				colorName = (colorName ?? "").Trim();
				
				// Unanchored and case-insensitive; a digit run too large for int makes int.Parse
				// throw, which ends in fallback.
				Match m = Regex.Match(colorName, @"RGB\s*\(\s*(?<R>\d+)\s*,\s*(?<G>\d+)\s*,\s*(?<B>\d+)\s*\)", RegexOptions.IgnoreCase);
				if (m != null && m.Success)
					return Color.FromRgb(int.Parse(m.Groups["R"].Value), int.Parse(m.Groups["G"].Value), int.Parse(m.Groups["B"].Value));
				
				if (colorName.StartsWith("0x", StringComparison.OrdinalIgnoreCase) || colorName.StartsWith("#"))
				{
					try { return Color.FromHex(colorName.Replace("0x", "#", StringComparison.OrdinalIgnoreCase)); } catch { return fallback; }
				}
				else if (colorName.StartsWith("Theme.", StringComparison.OrdinalIgnoreCase))
				{
					try { return Managers.ThemeManager.Current.GetColorByName(colorName.Substring("Theme.".Length)); } catch { return fallback; }
				}
				else if (int.TryParse(colorName ?? "", out int RGB))
				{
					// Red is the low byte, then green, then blue: 255 gives red, 65280 gives green
					// and 16711680 gives blue.
					int RR = RGB & 0xff, GG = (RGB >> 8) & 0xff, BB = (RGB >> 16) & 0xff;
					return Color.FromRgb(RR, GG, BB);
				}
				
				// Spaces count here: "Dark Blue" matches, "darkblue" does not.
				switch ((colorName ?? "").Trim().ToLower())
				{
					case "black": return Color.Black;
					case "white": return Color.White;
					case "palegoldenrod": return Color.FromRgb(218, 165, 32);
					case "beige": return Color.FromRgb(245, 245, 220);
					case "yellow": return Color.Yellow;
					case "blue": return Color.Blue;
					case "dark blue": return Color.Navy;
					case "purple": return Color.Purple;
					case "dark green": return Color.Green;
					case "red": return Color.Red;
					case "light gray": return Color.FromRgb(192, 192, 192);
					case "light grey":  return Color.FromRgb(192, 192, 192);
					case "gray": return Color.Gray;
					case "dark gray": return Color.FromRgb(64, 64, 64);
					case "lemon chiffon": return Color.FromRgb(255, 250, 205);
					case "green": return Color.Green;
					case "transparent": return Color.Transparent;
				}
			}
			catch {}
			
			return fallback;
		}
		
		public static ImageSource? GetImageSource(byte[]? data)
		{
			if (data == null)
				return null;
			
			// Each call of the factory opens a fresh MemoryStream over the array, so the image can
			// be loaded more than once.
			return ImageSource.FromStream(() => new MemoryStream(data));
		}
		
		public static string GetDialogResultButtonText(DialogResult dialogResult)
		{
			return dialogResult switch
			{
				DialogResult.OK => Managers.LocalizationManager.t("OK"),
				DialogResult.Cancel => Managers.LocalizationManager.t("Cancel"),
				DialogResult.Retry => Managers.LocalizationManager.t("Retry"),
				DialogResult.Yes => Managers.LocalizationManager.t("Yes"),
				DialogResult.No => Managers.LocalizationManager.t("No"),
				DialogResult.Abort => Managers.LocalizationManager.t("Abort"),
				DialogResult.Ignore => Managers.LocalizationManager.t("Ignore"),
				_ => string.Empty,
			};
		}

		public static Dictionary<string, string?> ParseTags(string value)
		{
			// "a=1| b |c=x=y" gives a→"1", b→null and c→"x=y"; keys ignore case, blank segments
			// are dropped, and a repeated name makes ToDictionary throw.
			return value.Split('|').Select(i => i.Trim()).Where(i => !string.IsNullOrWhiteSpace(i)).Select(i => ParseTag(i)).ToDictionary(i => i.tagName, i => i.tagValue, StringComparer.OrdinalIgnoreCase);
		}
		
		private static (string tagName, string? tagValue) ParseTag(string tag)
		{
			// Only the first '=' splits and nothing inside is trimmed, so "a = 1" gives name "a "
			// and value " 1".
			int equalsSignIndex = tag?.IndexOf('=') ?? -1;
			return equalsSignIndex < 0
				? (tag, null)
				: (tag.Substring(0, equalsSignIndex), tag.Substring(equalsSignIndex + 1));
		}
	}
}

/*
 * Describes how text looks. Each setting is stored as an optional own value that, when unset, is
 * read from a parent style and then from a fixed default. Reset methods clear an own value so it
 * inherits again, and ApplyLabelStyle copies the resolved values onto a Label. Equality and
 * hashing use the own values and the parent, not the resolved ones, and Dispose hands the parent
 * to Helpers.Release.
 */
using System;
using Xamarin.Forms;
using MiriTro.Managers;
using MiriTro.Utilities;

namespace MiriTro.UI
{
	public class TextStyle : IDisposable
	{
		public static readonly double DEFAULT_FONT_SIZE = 13;
		private static readonly Color DEFAULT_BACK_COLOR = Color.Transparent;
		private static readonly Color DEFAULT_FORE_COLOR = Color.Black;
		private static readonly bool DEFAULT_IS_STRIKE_THROUGH = false;
		private static readonly FontAttributes DEFAULT_FONT_ATTRIBUTES = FontAttributes.None;
		private static readonly bool DEFAULT_IS_UNDERLINE = false;
		private static readonly Alignments DEFAULT_ALIGNMENT = Alignments.CenterLeft;
		public static readonly TextType DEFAULT_TEXT_TYPE = TextType.Text;
		private static readonly int LABEL_BASE_HEIGHT = CalcBaseLabelHeight();
		
		private TextStyle? _parentStyle;
		private double? _fontSize;
		private Color? _backColor;
		private Color? _foreColor;
		private bool? _isStrikeThrough;
		private FontAttributes? _fontAttributes;
		private bool? _isUnderline;
		private Alignments? _alignments;
		private Thickness? _padding;
		private TextType? _textType;
		private readonly Disposer _disposer = new Disposer();
		
		public TextStyle(TextStyle? parentStyle)
		{
			_parentStyle = parentStyle;
			// Starts with no own values, so every property inherits from the parent or the
			// default.
			ResetAll();
		}

		public TextStyle() : this(null)
		{
		}
		
		/// <summary>
		/// Padding has no reset method and is left as it is.
		/// </summary>
		public void ResetAll()
		{
			ResetFontSize();
			ResetBackColor();
			ResetForeColor();
			ResetIsStrikeThrough();
			ResetFontAttributes();
			ResetIsUnderline();
			ResetAlignment();
			ResetTextType();
		}
		
		/// <summary>
		/// Resolves from the nearest style that set a value: child unset, parent 16 and grandparent
		/// 10 gives 16.
		/// </summary>
		public double FontSize { get => _fontSize ?? _parentStyle?.FontSize ?? DEFAULT_FONT_SIZE; set => _fontSize = value; }
		public void ResetFontSize() => _fontSize = null;
		public bool FontSizeHasValue() => _fontSize != null;
		
		public Color BackColor { get => _backColor ?? _parentStyle?.BackColor ?? DEFAULT_BACK_COLOR; set => _backColor = value; }
		public void ResetBackColor() => _backColor = null;
		public bool BackColorHasValue() => _backColor != null;
		
		public Color ForeColor { get => _foreColor ?? _parentStyle?.ForeColor ?? DEFAULT_FORE_COLOR; set => _foreColor = value; }
		public void ResetForeColor() => _foreColor = null;
		public bool ForeColorHasValue() => _foreColor != null;
		
		public bool IsStrikeThrough { get => _isStrikeThrough ?? _parentStyle?.IsStrikeThrough ?? DEFAULT_IS_STRIKE_THROUGH; set => _isStrikeThrough = value; }
		public void ResetIsStrikeThrough() => _isStrikeThrough = null;
		public bool IsStrikeThroughHasValue() => _isStrikeThrough != null;
		
		/// <summary>
		/// Reads the parent's property, so FontAttributes follows the grandparent
		/// and beyond; TextType below does the same.
		/// </summary>
		public FontAttributes FontAttributes { get => _fontAttributes ?? _parentStyle?.FontAttributes ?? DEFAULT_FONT_ATTRIBUTES; set => _fontAttributes = value; }
		public void ResetFontAttributes() => _fontAttributes = null;
		public bool FontAttributesHasValue() => _fontAttributes != null;
		
		public bool IsUnderline { get => _isUnderline ?? _parentStyle?.IsUnderline ?? DEFAULT_IS_UNDERLINE; set => _isUnderline = value; }
		public void ResetIsUnderline() => _isUnderline = null;
		public bool IsUnderlineHasValue() => _isUnderline != null;
		
		public Alignments Alignments { get => _alignments ?? _parentStyle?.Alignments ?? DEFAULT_ALIGNMENT; set => _alignments = value; }
		public void ResetAlignment() => _alignments = null;
		public bool AlignmentsHasValue() => _alignments != null;
		
		/// <summary>
		/// Has no default: with no own or inherited padding it stays null, and callers then use
		/// zero thickness.
		/// </summary>
		public Thickness? Padding { get => _padding ?? _parentStyle?.Padding; set => _padding = value; }
		public bool PaddingHasValue() => _padding != null;
		
		public TextType TextType { get => _textType ?? _parentStyle?.TextType ?? DEFAULT_TEXT_TYPE; set => _textType = value; }
		public void ResetTextType() => _textType = null;
		
		private static int CalcBaseLabelHeight()
		{
			try
			{
				return Device.RuntimePlatform == Device.iOS ? 20 : 20;
			}
			catch
			{
				return 20;
			}
		}
		
		/// <summary>
		/// Scales the base height by fontSize / 14 and floors it: 14 gives 20, the default 13 gives
		/// 18.57 floored to 18, and 28 gives 40.
		/// </summary>
		public static int CalcLabelHeight(double fontSize) => (int)Math.Floor(LABEL_BASE_HEIGHT * (fontSize / 14.0));
		/// <summary>
		/// Adds top plus bottom padding, truncated to int, to the font-based height.
		/// </summary>
		public int CalcLabelHeight() => CalcLabelHeight(FontSize) + (int)(Padding ?? new Thickness(0)).VerticalThickness;
		/// <summary>
		/// Both flags set give Underline | Strikethrough; neither gives None.
		/// </summary>
		public TextDecorations TextDecorations => (IsUnderline ? TextDecorations.Underline : TextDecorations.None) |
			(IsStrikeThrough ? TextDecorations.Strikethrough : TextDecorations.None);

		public void ApplyViewStyle(View view)
		{
			// Only the background is applied to a general view.
			view.BackgroundColor = BackColor;
		}
		
		/// <summary>
		/// Writes resolved values, so inherited settings reach the label; null padding becomes
		/// zero.
		/// </summary>
		public void ApplyLabelStyle(Label label)
		{
			ApplyViewStyle(label);
			label.FontSize = FontSize;
			label.Padding = Padding ?? new Thickness(0);
			label.TextColor = ForeColor;
			label.TextDecorations = TextDecorations;
			label.FontAttributes = FontAttributes;
			label.HorizontalTextAlignment = Alignments.Horizontal;
			label.VerticalTextAlignment = Alignments.Vertical;
			label.TextType = TextType;
		}

		public override bool Equals(object? obj)
		{
			// Compares own values, not resolved ones: a style that sets a black fore color differs
			// from one that only inherits the black default. Parents are compared through their
			// own Equals, which walks up the chain.
			return !(obj is TextStyle ts) ? false :
				_backColor != ts._backColor ? false :
				_fontAttributes != ts._fontAttributes ? false :
				_fontSize != ts._fontSize ? false :
				_foreColor != ts._foreColor ? false :
				_isStrikeThrough != ts._isStrikeThrough ? false :
				_isUnderline != ts._isUnderline ? false :
				!object.Equals(_parentStyle, ts._parentStyle) ? false :
				!Nullable.Equals(_alignments, ts._alignments) ? false :
				_textType != ts._textType ? false :
			true;
		}
		
		public override int GetHashCode()
		{
			var hash = new HashCode();
			hash.Add(_parentStyle);
			hash.Add(_fontSize);
			hash.Add(_backColor);
			hash.Add(_foreColor);
			hash.Add(_isStrikeThrough);
			hash.Add(_fontAttributes);
			hash.Add(_isUnderline);
			hash.Add(_alignments);
			hash.Add(_textType);
			return hash.ToHashCode();
		}
		
		public void Dispose()
		{
			// A false result from the disposer ends the call before the parent is released.
			if (!_disposer.Dispose(this))
				return;
				
			Helpers.Release(ref _parentStyle);
		}
	}
}

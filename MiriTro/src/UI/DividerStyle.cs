/*
 * A divider's size (default 1) and color (the theme's divider color at construction), compared by
 * value.
 */
using System;
using Xamarin.Forms;
using MiriTro.Managers;

namespace MiriTro.UI
{
	public class DividerStyle
	{
		public int Size { get; set; } = 1;
		public Color Color { get; set; } = ThemeManager.Current.DividerColor;

		public override bool Equals(object? obj)
		{
			return !(obj is DividerStyle other) ? false : Size != other.Size ? false : Color != other.Color ? false : true;
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(Size, Color);
		}
	}
}

/*
 * Defines the colors every theme shares. Derived themes supply the abstract colors, and the fixed
 * ones are the same in every theme. GetColorByName lets callers look up a color by its property
 * name instead of a typed property. It builds a name-to-color table from this instance the first
 * time it is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace MiriTro.Managers
{
    public abstract class LanveRixTheme
    {
		/// <summary>
		/// GetColorByName fills this on first use and never refreshes it, so it holds the values
		/// this instance returned at its first lookup. A theme switch gets a fresh table only
		/// because ThemeManager creates a new instance.
		/// </summary>
		private Dictionary<string, Color> _colors;

		public abstract OSAppTheme AppTheme { get; }

		public abstract Color FormBackgroundColor { get; }
		public abstract Color PanelBackgroundColor { get; }
		public abstract Color SettingCategoryBackgroundColor { get; }

		public abstract Color TextColor { get; }
		public abstract Color TextColorDim { get; }
		public Color TextColorDisabled => Color.FromRgb(60, 60, 60);

		public abstract Color TextBoxDisabledBackgroundColor { get; }
        public abstract Color TextBoxBorderColor { get; }


		public abstract Color TextColorSelected { get; }
		public abstract Color SelectedItemBackgroundColor { get; }

		public Color ButtonBackgroundColor => Color.FromRgb(90, 131, 190);
        public Color ButtonBackgroundTopEdgeColor => Color.FromRgb(121, 168, 224);
        public Color ButtonTextColor => Color.White;

        public abstract Color LanveRixBlue { get; }

        public abstract Color TabTextColor { get; }
        public abstract Color TabSelectedTextColor { get; }

        public abstract Color DividerColor { get; }
        public abstract Color HeaderBackgroundColor { get; }
        public abstract Color ContextButtonBackgroundColor { get; }
		
        public Color ButtomContextMenuBackgroundColor => Color.FromRgb(49, 81, 128);
        public Color ButtomContextMenuTextColor => Color.White;
        public Color ButtomContextMenuBackgroundColorHighlight => Color.FromRgb(75, 117, 182);
        public Color ButtomContextMenuBorderColor => Color.FromRgb(40, 40, 40);
        public Color GridGroupingFooterColor => Color.FromRgb(232, 235, 240);
        public Color GridStatusWarningColor => Color.FromRgb(226, 123, 130);
        public Color GridStatusDisabledColor => Color.FromRgb(226, 226, 226);
        public Color GridStatusNormalColor => Color.FromRgb(96, 171, 211);
		public Color WarningTextColor => Color.FromRgb(155, 0, 0);
		public Color ModifiedBackgroundColor => Color.FromRgb(244, 228, 175);
		public abstract Color ButtonBorderColor { get; }

		public Color GridGroupSectionTextColor => Color.FromRgb(0, 120, 255);

		public Color GroupTextColor => Color.FromRgb(60, 60, 60);

		public Color GetColorByName(string propertyName) {
			// This alias is answered before the table is consulted, because it is not a property
			// name and would otherwise miss.
			if (propertyName == "Color.Background.General.ReadOnly") {
				return TextBoxDisabledBackgroundColor;
			}

			if (_colors == null) {
				// Reflection runs over LanveRixTheme but reads each getter on this, so it picks up
				// the derived theme's overrides. OrdinalIgnoreCase makes "textcolor" and
				// "TextColor" the same key.
				_colors = typeof(LanveRixTheme)
					.GetProperties(BindingFlags.Public | BindingFlags.Instance)
					.Where(p => p.PropertyType == typeof(Color))
					.Select(p => new KeyValuePair<string, Color>(p.Name, (Color)p.GetValue(this)))
					.ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase);
			}

			// An unknown name throws KeyNotFoundException from the dictionary indexer.
			return _colors[propertyName];
		}
	}
}

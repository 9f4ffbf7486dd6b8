/*
 * Keeps one active theme object in Current and replaces it when the application's requested theme
 * changes. Init must run first with the application: it pins the user theme to Light, activates
 * it, and subscribes to RequestedThemeChanged. After that, every change event goes through
 * ActivateTheme. Readers always get a theme, since Current starts as a LightTheme before Init
 * runs.
 */
using Xamarin.Forms;

namespace MiriTro.Managers
{
	public static class ThemeManager
    {
		public static void Init(Application application) {
			// Current already starts as LightTheme, so the ActivateTheme call that follows returns
			// early without creating a second instance.
			application.UserAppTheme = OSAppTheme.Light;
			ActivateTheme(application.UserAppTheme);
			application.RequestedThemeChanged += Application_RequestedThemeChanged;
		}

		private static void Application_RequestedThemeChanged(object sender, AppThemeChangedEventArgs e) {
			ActivateTheme(e.RequestedTheme);
		}

		private static void ActivateTheme(OSAppTheme appTheme) {
			// Skipping when the theme is unchanged keeps the existing instance, and with it the
			// GetColorByName table it has already cached.
			if (Current?.AppTheme == appTheme) {
				return;
			}

			switch (appTheme) {
				case OSAppTheme.Light:
					Current = new LightTheme();
					break;

				case OSAppTheme.Dark:
					Current = new DarkTheme();
					break;

				// Unspecified, or any other value, falls back to Light.
				default:
					Current = new LightTheme();
					break;
			}
		}

		/// <summary>
		/// Only ActivateTheme assigns this after startup, so callers that read it before and after
		/// a switch hold different instances.
		/// </summary>
		public static LanveRixTheme Current { get; private set; } = new LightTheme();

		/// <summary>
		/// Overrides every abstract color for OSAppTheme.Dark; its AppTheme value is what
		/// ActivateTheme compares against.
		/// </summary>
		class DarkTheme : LanveRixTheme
        {
			public override OSAppTheme AppTheme => OSAppTheme.Dark;

			public override Color FormBackgroundColor => Color.Black;
            public override Color PanelBackgroundColor => Color.FromRgb(15, 12, 10);
            public override Color SettingCategoryBackgroundColor => Color.FromRgb(55, 55, 55);
            public override Color TextColor => Color.White;
            public override Color TextColorSelected => Color.Black;
            public override Color SelectedItemBackgroundColor => Color.LightGray;
            public override Color DividerColor => Color.FromRgb(207, 207, 207);
            public override Color HeaderBackgroundColor => Color.FromRgb(223, 226, 230);
            public override Color ContextButtonBackgroundColor => Color.FromRgb(243, 246, 251);
            public override Color TextBoxDisabledBackgroundColor => Color.FromRgb(220, 220, 220);
            public override Color TextBoxBorderColor => Color.FromRgb(130, 130, 130);
            public override Color TextColorDim => Color.FromRgb(55, 55, 55);
            public override Color TabTextColor => Color.FromRgb(27, 90, 161);
            public override Color TabSelectedTextColor => Color.FromRgb(55, 55, 55);
            public override Color LanveRixBlue => Color.FromRgb(41, 67, 104);
            public override Color ButtonBorderColor => Color.FromRgb(79, 81, 80);
        }
        /// <summary>
        /// Light counterpart, and the theme Current holds from startup.
        /// </summary>
        class LightTheme : LanveRixTheme
        {
			public override OSAppTheme AppTheme => OSAppTheme.Light;

			public override Color FormBackgroundColor => Color.White;
			public override Color PanelBackgroundColor => Color.FromRgb(240, 243, 245);
			public override Color SettingCategoryBackgroundColor => Color.FromRgb(200, 200, 200);
			public override Color TextColor => Color.Black;
			public override Color TextColorSelected => Color.White;
			public override Color SelectedItemBackgroundColor => Color.LightGray;
            public override Color DividerColor => Color.FromRgb(207, 207, 207);
            public override Color HeaderBackgroundColor => Color.FromRgb(223, 226, 230);
            public override Color ContextButtonBackgroundColor => Color.FromRgb(243, 246, 251);
            public override Color TextBoxDisabledBackgroundColor => Color.FromRgb(220, 220, 220);
            public override Color TextBoxBorderColor => Color.FromRgb(130, 130, 130);
            public override Color TextColorDim => Color.FromRgb(55, 55, 55);
            public override Color TabTextColor => Color.FromRgb(27, 90, 161);
            public override Color TabSelectedTextColor => Color.FromRgb(55, 55, 55);
            public override Color LanveRixBlue => Color.FromRgb(41, 67, 104);
            public override Color ButtonBorderColor => Color.FromRgb(79, 81, 80);
        }
    }
}

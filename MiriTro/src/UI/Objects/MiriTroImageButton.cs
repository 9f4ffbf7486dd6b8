/*
 * Builds a tappable image with an optional caption, rounded backdrop and count badge, all stacked
 * in one Grid that serves as the content of a gesture view. At first only the Image exists. The
 * backdrop, caption row and badge parts are created on first need and afterwards are shown or
 * hidden, never removed. Each property setter stores its value and calls the matching Update
 * method, and bindable-property changes reach the inner controls through OnPropertyChanged. The
 * accessibility name and hint are refreshed whenever the text, the tooltip or the visibility
 * changes.
 */
using System;
using MiriTro.Managers;
using MiriTro.Utilities;
using Xamarin.Forms;

namespace MiriTro.UI.Objects
{
	public class MiriTroImageButton : MiriTroGesturesContentView
	{
		/// <summary>
		/// This property is two-way bindable, and OnPropertyChanged copies each change to the inner
		/// Image.
		/// </summary>
		public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create("ImageSource", typeof(ImageSource), typeof(MiriTroImageButton), null, BindingMode.TwoWay);
		public ImageSource ImageSource
		{
			get { return (ImageSource)GetValue(ImageSourceProperty); }
			set { SetValue(ImageSourceProperty, value); }
		}

		private double _imageSize;
		/// <summary>
		/// Sets both dimensions of the inner Image and resizes the backdrop, which is 14 larger;
		/// for example, 24 gives a 38 by 38 backdrop.
		/// </summary>
		public double ImageSize
		{
			get { return _imageSize; }
			set
			{
				_image.HeightRequest = value;
				_image.WidthRequest = value;
				_imageSize = value;
				UpdateBackground();
			}
		}

		private bool _hideText = false;
		public bool HideText
		{
			get => _hideText;
			set
			{
				_hideText = value;
				UpdateLabel();
			}
		}

		private Color _imageBackgroundColor;
		public Color ImageBackgroundColor
		{
			get => _imageBackgroundColor;
			set
			{
				_imageBackgroundColor = value;
				UpdateBackground();
			}
		}


		/// <summary>
		/// The property is registered under the name TextProperty, and OnPropertyChanged matches on
		/// that name to refresh the caption and accessibility.
		/// </summary>
		public static readonly BindableProperty TextProperty = BindableProperty.Create("TextProperty", typeof(string), typeof(MiriTroImageButton), null, BindingMode.TwoWay);
		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		/// <summary>
		/// A nullable backing field records whether a value was set. Only set values are copied to
		/// the caption, and the getter falls back to the Label default.
		/// </summary>
		private Color? _textColor;
		public Color TextColor
		{
			get => _textColor ?? (Color)Label.TextColorProperty.DefaultValue;
			set
			{
				_textColor = value;
				UpdateLabel();
			}
		}

		private double? _textWidth;
		public double TextWidth
		{
			get => _textWidth ?? (double)VisualElement.WidthRequestProperty.DefaultValue;
			set
			{
				_textWidth = value;
				UpdateLabel();
			}
		}

		private double? _fontSize;
		public double FontSize
		{
			get => _fontSize ?? (double)Label.FontSizeProperty.DefaultValue;
			set
			{
				_fontSize = value;
				UpdateLabel();
			}
		}

		private FontAttributes? _fontAttributes;
		public FontAttributes FontAttributes
		{
			get => _fontAttributes ?? (FontAttributes)Label.FontAttributesProperty.DefaultValue;
			set
			{
				_fontAttributes = value;
				UpdateLabel();
			}
		}

		/// <summary>
		/// The diameter of the badge circle, which is also the extra room the badge container takes
		/// beyond the image.
		/// </summary>
		private const double BADGE_SIZE = 16.5;
		public string BadgeValue
		{
			get => _badgeValue;
			set
			{
				_badgeValue = value;
				UpdateBadge();
			}
		}

		private string _badgeValue;

		public BadgeVisibilities BadgeVisibility
		{
			get => _badgeVisibility;
			set
			{
				_badgeVisibility = value;
				UpdateBadge();
			}
		}

		/// <summary>
		/// Auto shows the badge only for non-empty text, Always shows it even when empty, and any
		/// other value hides it.
		/// </summary>
		BadgeVisibilities _badgeVisibility = BadgeVisibilities.Auto;

		public Color BadgeBackgroundColor
		{
			get => _badgeBackgroundColor;
			set
			{
				_badgeBackgroundColor = value;
				UpdateBadge();
			}
		}
		/// <summary>
		/// Theme colours are read once when the button is constructed, so a later theme change does
		/// not recolour an existing badge.
		/// </summary>
		Color _badgeBackgroundColor = ThemeManager.Current.LanveRixBlue;

		public Color BadgeTextColor
		{
			get => _badgeTextColor;
			set
			{
				_badgeTextColor = value;
				UpdateBadge();
			}
		}
		Color _badgeTextColor = ThemeManager.Current.TextColorSelected;

		public MiriTroImageButton()
		{
			base.InputTransparent = false;

			_image = new Image()
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				InputTransparent = true
			};

			// The badge container is sized from the image's measured size, so it has to follow
			// size changes.
			_image.SizeChanged += OnImageSizeChanged;

			_mainContent = new Grid()
			{
				RowSpacing = 0,
				RowDefinitions = { new RowDefinition() { Height = GridLength.Star } },
				InputTransparent = true
			};

			_mainContent.Children.Add(_image);

			base.Content = _mainContent;

			// The null-conditional calls stop the chain wherever the accessibility helper returns
			// null.
			this
			.Accessibility()
			?.Set()
			?.ControlType(AccessibleControlTypes.Button);

			UpdateAccessibility();
		}

		private void OnImageSizeChanged(object sender, EventArgs e)
		{
			UpdateBadgePosition();
		}

		private Image _image;
		private Label _label;
		private MiriTroRoundedBox _imageBackground;
		private Label _badgeLabel;
		private Xamarin.Forms.Grid _badgeContainer;
		private MiriTroRoundedBox _badgeBackground;
		private Grid _mainContent;

		private void UpdateBackground()
		{
			// The backdrop gets 7 extra on each side of the image.
			double backgroundSize = _imageSize + 14;

			// Transparent means no backdrop: it hides an existing backdrop and creates none.
			if (_imageBackgroundColor != Color.Transparent)
			{
				if (_imageBackground == null)
				{
					_imageBackground = new MiriTroRoundedBox()
					{
						CornerRadius = 7,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						VerticalOptions = LayoutOptions.FillAndExpand,
						InputTransparent = true
					};

					_mainContent.Children.Add(_imageBackground);
					// Lowering the backdrop draws it behind the image that was added earlier.
					_mainContent.LowerChild(_imageBackground);
				}

				_imageBackground.BackgroundColor = _imageBackgroundColor;
				_imageBackground.IsVisible = true;

				// Size and placement change only when the requested size differs from the current
				// one.
				if (_imageBackground.HeightRequest != backgroundSize || _imageBackground.WidthRequest != backgroundSize)
				{
					_imageBackground.HeightRequest = backgroundSize;
					_imageBackground.WidthRequest = backgroundSize;

					// An ImageSize of 0 still gives a centred 14 by 14 backdrop. Only an ImageSize
					// of -14 or less makes it fill the grid; for example, -20 gives -6.
					if (backgroundSize > 0)
					{
						_imageBackground.VerticalOptions = LayoutOptions.Center;
						_imageBackground.HorizontalOptions = LayoutOptions.Center;
					}
					else
					{
						_imageBackground.VerticalOptions = LayoutOptions.FillAndExpand;
						_imageBackground.HorizontalOptions = LayoutOptions.FillAndExpand;
					}
				}
			}
			else if (_imageBackground != null)
			{
				_imageBackground.IsVisible = false;
			}
		}

		private void UpdateBadgePosition()
		{
			var badgeContainer = _badgeContainer;
			// There is nothing to place until InitBadges has built the container.
			if (badgeContainer == null)
			{
				return;
			}

			// With a visible backdrop the container sits just inside it, so a 38 backdrop gives
			// 33.875. Otherwise it spans the image plus one badge size, so a 24 image gives 40.5
			// and the badge overhangs the top-right corner by 8.25.
			if (_imageBackground?.IsVisible ?? false)
			{
				badgeContainer.WidthRequest = _imageBackground.WidthRequest - 4.125;
				badgeContainer.HeightRequest = _imageBackground.HeightRequest - 4.125;
			}
			else
			{
				badgeContainer.WidthRequest = _image.Width + BADGE_SIZE;
				badgeContainer.HeightRequest = _image.Height + BADGE_SIZE;
			}
		}

		public LayoutOptions HorizontalContentOptions
		{
			get => _mainContent.HorizontalOptions;
			set => _mainContent.HorizontalOptions = value;
		}

		public LayoutOptions VerticalContentOptions
		{
			get => _mainContent.VerticalOptions;
			set => _mainContent.VerticalOptions = value;
		}

		private void UpdateBadge()
		{
			bool badgeVisible;

			switch (_badgeVisibility)
			{
				case BadgeVisibilities.Always:
					badgeVisible = true;
					break;

				case BadgeVisibilities.Auto:
					badgeVisible = !string.IsNullOrEmpty(_badgeValue);
					break;

				default:
					badgeVisible = false;
					break;
			}

			// Badge parts are built only when the badge is to be shown. If it never has been
			// shown, the steps below find null parts and do nothing.
			if (badgeVisible)
			{
				InitBadges();
			}

			// Each step compares values before assigning, so repeated calls leave unchanged parts
			// alone.
			if (_badgeContainer != null && _badgeContainer.IsVisible != badgeVisible)
			{
				_badgeContainer.IsVisible = badgeVisible;
			}

			if (_badgeBackground != null && _badgeBackground.BackgroundColor != _badgeBackgroundColor)
			{
				_badgeBackground.BackgroundColor = _badgeBackgroundColor;
			}

			if (_badgeLabel != null)
			{
				if (_badgeLabel.Text != _badgeValue)
				{
					// Shorter text gets a larger font to fit the 16.5 circle: 11 for zero or one
					// character, 10 for two, 8 for three, and 5.75 for four or more.
					_badgeLabel.Text = _badgeValue;

					//Adjust font size according to our needs
					_badgeLabel.FontSize = (_badgeValue ?? "").ToString().Length switch
					{
						0 => 11,
						1 => 11,
						2 => 10,
						3 => 8,
						_ => 5.75,
					};
				}

				if (_badgeLabel.TextColor != _badgeTextColor)
				{
					_badgeLabel.TextColor = _badgeTextColor;
				}
			}
		}

		void InitBadges()
		{
			// The container is built last among the badge parts, so its presence means all of them
			// exist.
			if (_badgeContainer != null)
			{
				return;
			}

			_badgeLabel = new Label()
			{
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = 10,
				FontAttributes = FontAttributes.Bold,
				Margin = new Thickness(0),
				WidthRequest = BADGE_SIZE,
				HeightRequest = BADGE_SIZE,
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.End,
			};

			_badgeBackground = new MiriTroRoundedBox()
			{
				CornerRadius = 8,
				Opacity = 0.85,
				InputTransparent = true,
				WidthRequest = BADGE_SIZE,
				HeightRequest = BADGE_SIZE,
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.End,
			};

			_badgeContainer = new Grid()
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				InputTransparent = true,
				IsVisible = false
			};

			_badgeContainer.Children.Add(_badgeBackground);
			_badgeContainer.Children.Add(_badgeLabel);

			_mainContent.Children.Add(_badgeContainer);

			// The image may already have a size, so the container is sized now instead of waiting
			// for the next SizeChanged.
			UpdateBadgePosition();
		}


		private void OnTextChanged()
		{
			UpdateLabel();
			UpdateAccessibility();
		}

		private void UpdateAccessibility()
		{
			// A visible button is named by its text, or by the tooltip when the text is blank. The
			// tooltip becomes the hint only when there is text, so it never fills both name and
			// hint.
			if (IsVisible)
			{
				this
				.Accessibility()
				?.Set()
				?.Name(!string.IsNullOrWhiteSpace(Text) ? Text : ToolTipText)
				?.Hint(!string.IsNullOrWhiteSpace(Text) ? ToolTipText : null);
			}
			else
			{
				this
				.Accessibility()
				?.Exclude();
			}
		}

		private void UpdateLabel()
		{
			// The caption shows only when it is not hidden and the text is not blank.
			if (_hideText == false && !string.IsNullOrWhiteSpace(Text))
			{
				if(_label == null)
				{
					_label = new Label()
					{
						LineBreakMode = LineBreakMode.WordWrap,
						HorizontalTextAlignment = TextAlignment.Center,
						VerticalTextAlignment = TextAlignment.Start,
						Margin = new Thickness(5, 2, 5, 0),
						InputTransparent = true,
					};

					// Row 1 is added once, together with the label, so RowDefinitions[1] below
					// exists whenever _label does.
					Grid.SetRow(_label, 1);

					_mainContent.RowDefinitions.Add(new RowDefinition());
					_mainContent.Children.Add(_label);
				}

				// With a caption, the image row fits the image and the caption takes the rest.
				// Hiding the caption swaps these so the image fills the button.
				_mainContent.RowDefinitions[0].Height = GridLength.Auto;
				_mainContent.RowDefinitions[1].Height = GridLength.Star;

				_label.IsVisible = true;
				_label.Text = Text;

				// Styling that was never set leaves the label's own defaults in place.
				if (_textColor != null)
				{
					_label.TextColor = _textColor.Value;
				}

				if (_textWidth != null)
				{
					_label.WidthRequest = _textWidth.Value;
				}

				if (_fontSize != null)
				{
					_label.FontSize = _fontSize.Value;
				}

				if (_fontAttributes != null)
				{
					_label.FontAttributes = _fontAttributes.Value;
				}
			}
			else if(_label != null)
			{
				_label.IsVisible = false;

				_mainContent.RowDefinitions[0].Height = GridLength.Star;
				_mainContent.RowDefinitions[1].Height = GridLength.Auto;
			}
		}


		private string _toolTipText;

		public string ToolTipText
		{
			get { return _toolTipText; }
			set
			{
				_toolTipText = value;
				UpdateAccessibility();
			}
		}

		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			if (propertyName == nameof(IsVisible))
			{
				UpdateAccessibility();
			}
			else if (propertyName == ImageSourceProperty.PropertyName)
			{
				_image.Source = ImageSource;
			}
			else if (propertyName == TextProperty.PropertyName)
			{
				OnTextChanged();
			}
			else if (propertyName == VisualElement.IsEnabledProperty.PropertyName)
			{
				// Disabling dims only the image, to 0.15, and leaves the caption and badge as they
				// are.
				_image.Opacity = IsEnabled ? 1.0 : 0.15;
			}
		}

		protected override void OnDisposed()
		{
			Helpers.Release(ref _label);
			Helpers.Release(ref _imageBackground);
			Helpers.Release(ref _badgeLabel);
			Helpers.Release(ref _badgeContainer);
			Helpers.Release(ref _badgeBackground);
			Helpers.Release(ref _mainContent);

			// The SizeChanged handler added in the constructor is detached before the image is
			// released.
			if (_image != null)
			{
				_image.SizeChanged -= OnImageSizeChanged;
				Helpers.Release(ref _image);
			}

			base.OnDisposed();
		}
	}
}

/*
 * Shows a form object's text in a five-column grid. Column 1 holds an optional image, column 2 the
 * label and column 3 an optional tooltip icon, while columns 0 and 4 are spacers whose widths set
 * the horizontal alignment. Text and TextColor are bindable properties on the wrapper, and
 * OnPropertyChanged copies them to the inner Label, replacing the text with asterisks when
 * permissions mask it. Settings arrive through SetUIProperty and data through ConsumeData, and
 * both run ApplyFormat, which can split a colour name off the text. The label has no save status,
 * and its payload carries only the text.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.Utilities;

namespace MiriTro.UI.Objects
{
    /// <summary>
    /// Display-only object: SetFocus, AddChildObject and OnPanelCreationFinished do nothing.
    /// </summary>
    public class MiriTroLabel : Grid, IMiriTroViewObject
    {
        /// <summary>
        /// Defaults to black, and each change is copied to the inner label in OnPropertyChanged.
        /// </summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
            nameof(TextColor),
            typeof(Color),
            typeof(MiriTroLabel),
            Color.Black);

        /// <summary>
        /// No default value is given, so the text is null until Init assigns an empty string.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text),
            typeof(string),
            typeof(MiriTroLabel));

        /// <summary>
        /// Shared by all instances and used only to tint labels in developer mode.
        /// </summary>
        private static readonly Random _random = new Random();

        private readonly Disposer _disposer = new Disposer();

        private Label _label;
        private MiriTroGesturesContentView _toolTipImageContainer;
        private string _toolTipText;
        private MiriTroObjectMembers _miriTroObjectMembers;
        private string _format;
        /// <summary>
        /// Starts at the enum default, Start, which matches the initial spacer widths of Auto for
        /// column 0 and Star for column 4.
        /// </summary>
        private TextAlignment _horizontalTextAlignment;
        private Image _image;
        private Image _toolTipImage;

        private IMiriTroPanel _miriTroPanel;

        public IMiriTroForm MiriTroForm => MiriTroPanel?.MiriTroForm;
        public IMiriTroPanel MiriTroPanel => _miriTroPanel;

        public IMiriTroObject MiriTroObject => this;

        /// <summary>
        /// Labels take no part in save tracking, so callers get null.
        /// </summary>
        public IMiriTroObjectSaveStatus SaveStatus => null;

        public MiriTroObjectMembers MiriTroObjectMembers
        {
            get => _miriTroObjectMembers;
            // Assigning members resets the display state through Init.
            set => Init(value);
        }

        public string Text
        {
            get => GetValue(TextProperty) as string;
            set => SetValue(TextProperty, value);
        }

        public FontAttributes FontAttributes
        {
            get => _label.FontAttributes;
            set => _label.FontAttributes = value;
        }

        public double FontSize
        {
            get => _label.FontSize;
            set => _label.FontSize = value;
        }

        public TextAlignment VerticalTextAlignment
        {
            get => _label.VerticalTextAlignment;
            set => _label.VerticalTextAlignment = value;
        }

        public TextAlignment HorizontalTextAlignment
        {
            get => _horizontalTextAlignment;
            set => SetHorizontalTextAlignment(value);
        }

        public Color TextColor
        {
            get => (Color) GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public LineBreakMode LineBreakMode
        {
            get => _label.LineBreakMode;
            set => _label.LineBreakMode = value;
        }

        public string ToolTipText
        {
            get => _toolTipText;
            set => SetToolTipText(value);
        }

        public MiriTroLabel(IMiriTroPanel miriTroPanel = null)
        {
            // Init variables
            _miriTroPanel = miriTroPanel;

            // Init layout
            RowSpacing = 0;
            ColumnSpacing = 0;

            // Columns 0 to 3 size to their content and column 4 takes the remaining width, which
            // left-aligns the content until SetHorizontalTextAlignment changes the spacers.
            ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });

            // Add label
            _label = new Label()
            {
                HorizontalTextAlignment = _horizontalTextAlignment,
                Text = (string) TextProperty.DefaultValue,
                TextColor = (Color)TextColorProperty.DefaultValue,
            };

            Grid.SetColumn(_label, 2);

            // The label must exist before TextColor is set below, because OnPropertyChanged writes
            // through to _label.
            Children.Add(_label);

            // Init text color
            TextColor = ThemeManager.Current.TextColor;

            // Debug
            if (SettingsManager.IsDeveloperMode.Value && SettingsManager.DeveloperShowLabels.Value)
            {
                // In developer mode a random translucent background makes each label's bounds
                // visible.
                BackgroundColor = Color.FromRgba(_random.NextDouble(), _random.NextDouble(), _random.NextDouble(), 0.75);
            }
        }

        /// <summary>
        /// Resets visibility, alignment, text and font for newly assigned members. Setting Start
        /// changes no columns unless another alignment was set before.
        /// </summary>
        private void Init(MiriTroObjectMembers value)
        {
            _miriTroObjectMembers = value;

            IsVisible = true;
            VerticalTextAlignment = TextAlignment.Center;
            HorizontalTextAlignment = TextAlignment.Start;
            Text = "";
            FontSize = TextStyle.DEFAULT_FONT_SIZE;
            FontAttributes = FontAttributes.Bold;
        }

        private void SetToolTipText(string value)
        {
            _toolTipText = value;
            UpdateToolTipImage();
        }

        /// <summary>
        /// A blank tooltip hides the icon instead of removing it, so the icon is created and added
        /// to column 3 at most once and then reused.
        /// </summary>
        private void UpdateToolTipImage()
        {
            if (string.IsNullOrWhiteSpace(_toolTipText))
            {
                if (_toolTipImageContainer != null)
                {
                    _toolTipImageContainer.IsVisible = false;
                }

                return;
            }

            if (_toolTipImageContainer == null)
            {
                _toolTipImageContainer = new MiriTroGesturesContentView()
                {
                    Margin = new Thickness(5, 0, 0, 0),
                    Content = _toolTipImage = new Image()
                    {
                        Source = ImageSource.FromFile("CircleiBlue.png"),
                        WidthRequest = 15,
                        HeightRequest = 15
                    }
                };

                AccessibilityManager.Accessibility(_toolTipImageContainer)?.Exclude();

                Grid.SetColumn(_toolTipImageContainer, 3);
                Children.Add(_toolTipImageContainer);

                // Pressing the icon shows the tooltip text as a toast.
                _toolTipImageContainer.SetSinglePressed(OnToolTipSinglePressed);
            }

            // Show tooltip image
            _toolTipImageContainer.IsVisible = true;
        }

        private void OnToolTipSinglePressed(object sender)
        {
            // ToolTipText is read again on the main thread, so a tooltip cleared before the press
            // is handled shows nothing. The toast is given a duration argument of 3000.
            Helpers.SafeBeginInvokeOnMainThread(() =>
            {
                if (!string.IsNullOrWhiteSpace(ToolTipText))
                {
                    AlertManager.DisplayToastNotification(ToolTipText, 3000);
                }
            }, "");
        }

        private void ApplyFormat()
        {
            // Does nothing unless both the text and the format are non-blank; it is called after
            // each text or format change.
            if (string.IsNullOrWhiteSpace(Text) || string.IsNullOrWhiteSpace(_format))
            {
                return;
            }

            // The format name is compared case-insensitively. Example: the text "Red, Done" passes
            // "Red" to Converters.GetColorFromName with black as the fallback and leaves "Done",
            // with the leading space trimmed.
            if (_format.ToLower() == "color status")
            {
                // A value without a comma is left as it is.
                int index = Text.IndexOf(',');
                if (index < 0)
                {
                    return;
                }
                TextColor = Converters.GetColorFromName(Text.Substring(0, index), Color.Black);
                // A remainder that still holds a comma would be split again on the next
                // ApplyFormat call, for instance when Format is set after the text.
                Text = Text.Substring(index + 1, Text.Length - (index + 1)).TrimStart();
            }
        }

        public void SetUIProperty(ObjectPropertyTypes objectPropertyType, object value)
        {
            switch (objectPropertyType)
            {
                case ObjectPropertyTypes.DisplayText:
                    // Literal backslash-r and backslash-n sequences in the incoming text become
                    // real carriage-return and newline characters before formatting.
                    Text = (value as string).Replace("\\r", "\r").Replace("\\n", "\n");
                    ApplyFormat();
                    break;

                case ObjectPropertyTypes.TextAlignment:
                    Alignments alignment = (Alignments)value;

                    HorizontalTextAlignment = alignment.Horizontal;
                    VerticalTextAlignment = alignment.Vertical;
                    break;

                case ObjectPropertyTypes.Invisible:
                    // Invisible is the inverse of IsVisible.
                    IsVisible = (bool) value == false;
                    break;

                case ObjectPropertyTypes.Format:
                    // The format is applied to the current text at once.
                    _format = (string)value;

                    ApplyFormat();
                    break;

                case ObjectPropertyTypes.Image:
                    ImageSource imageSource = (ImageSource) value;

                    // The image is created in column 1 on the first non-null source; after that it
                    // is only shown or hidden.
                    if (imageSource != null)
                    {
                        if (_image == null)
                        {
                            _image = new Image()
                            {
                                Margin = new Thickness(2, 2, 5, 2)
                            };

                            AccessibilityManager.Accessibility(_image).Exclude();

                            Grid.SetColumn(_image, 1);

                            Children.Add(_image);
                        }

                        _image.IsVisible = true;
                        _image.Source = imageSource;
                    }
                    else
                    {
                        if (_image != null)
                        {
                            _image.Source = null;
                            _image.IsVisible = false;
                        }
                    }

                    break;

                case ObjectPropertyTypes.Font:
                    if (value is FontInfo font)
                    {
                        // Fonts whose names start with User_Font fall back to bold; the size is
                        // applied in either case.
                        if (font.Name.StartsWith("User_Font"))
                        {
                            // This is a font not found in the app, we will then use Bold as default
                            FontAttributes = FontAttributes.Bold;
                        }
                        else
                        {
                            FontAttributes = font.Attributes;
                        }
                        FontSize = font.Size;
                    }
                    break;

                case ObjectPropertyTypes.ToolTipText:
                    ToolTipText = (string) value;
                    break;
            }
        }

        public void ConsumeData(ConsumeDataContext context, JToken payloadData)
        {
            // Resolves placeholders and converts the same escape sequences as DisplayText, then
            // applies the format.
            Text = context.ResolvePlaceholders(payloadData.Value<string>(), true).Replace("\\r", "\r").Replace("\\n", "\n");

            ApplyFormat();
        }

        /// <summary>
        /// Example: Center makes columns 0 and 4 both Star, so they split the spare width and
        /// centre the content. End makes column 0 Star and column 4 Auto, and Start makes column 0
        /// Auto and column 4 Star.
        /// </summary>
        private void SetHorizontalTextAlignment(TextAlignment value)
        {
            if (_horizontalTextAlignment == value)
            {
                return;
            }

            _horizontalTextAlignment = value;

            // For center and right alignments make column 0 to expand
            ColumnDefinitions[0].Width = value == TextAlignment.Start ? GridLength.Auto : GridLength.Star;

            // For center and left alignments make column 4 to expand
            ColumnDefinitions[4].Width = value == TextAlignment.End ? GridLength.Auto : GridLength.Star;
        }

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Text and TextColor live on the wrapper as bindable properties; this override copies
            // them to the inner label whenever they change.
            if (propertyName == TextColorProperty.PropertyName)
            {
                _label.TextColor = TextColor;
            }
            else if (propertyName == TextProperty.PropertyName)
            {
                // When permissions mask the object, the label shows a fixed asterisk string while
                // Text keeps the real value.
                if (this.IsPermissionMasked())
                {
                    _label.Text = "*********";
                }
                else
                {
                    _label.Text = Text;
                }
            }
        }

        public JObject GeneratePayloadData()
        {
            JObject result = new JObject()
            {
                ["Data"] = Text,
            };
            
            return result;
        }

        public void AddChildObject(IMiriTroObject childObject)
        {
        }

        public int? CalcDefaultHeight()
        {
            // Counts lines with a multiline pattern: "a\nb" gives two matches and the empty string
            // gives one. The result is then multiplied by the height of one line at the current
            // FontSize, and is never less than one line.
            int lines = Regex.Matches(Text, "^.*?$", RegexOptions.Multiline).Count;
            return TextStyle.CalcLabelHeight(FontSize) * Math.Max(1, lines);
        }

        public void SetFocus()
        {
        }

        public void OnPanelCreationFinished()
        {
        }

        string IMiriTroObject.PreProcessPropertyValue(ObjectPropertyTypes objectPropertyType, string value)
        {
            return value;
        }

        void IMiriTroObject.OnPropertyChanged(ObjectPropertyTypes objectPropertyType)
        {
        }

        public void Dispose()
        {
            // Teardown continues only when _disposer.Dispose returns true.
            if (!_disposer.Dispose(this))
            {
                return;
            }

            _miriTroPanel = null;

            Helpers.Release(ref _label);
            Helpers.Release(ref _miriTroObjectMembers);
            Helpers.Release(ref _toolTipImage);
            Helpers.Release(ref _toolTipImageContainer);
            Helpers.Release(ref _image);
        }

        bool IMiriTroObject.IsEnabled => IsEnabled;
    }
}

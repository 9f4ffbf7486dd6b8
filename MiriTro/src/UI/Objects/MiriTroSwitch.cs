/*
 * Shows a checkbox-style toggle made of four overlapping images in one Grid, and UpdateImages
 * picks which one is visible from the enabled, read-only and toggled state. A tap flips IsToggled
 * inside the form's UI action wrapper and then runs the Click handler. A real change of IsToggled
 * marks the object for saving and raises Toggled. The panel drives the view through SetUIProperty,
 * ConsumeData and GeneratePayloadData, which store the state as "1" or "0". A text label and an
 * info icon are built only when first needed, and the accessible name, value and hint are rebuilt
 * after every state change.
 */
using System;
using Xamarin.Forms;
using MiriTro.Interfaces;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;
using MiriTro.Enumerations;
using MiriTro.Utilities;
using MiriTro.Managers;
using static MiriTro.Managers.AccessibilityManager;

namespace MiriTro.UI.Objects
{
    public class MiriTroSwitch : ContentView, IMiriTroViewObject, IDisposable
    {
        private const int DEFAULT_FONT_SIZE = 16;
        /// <summary>
        /// Shared by all instances and used only to tint the background in developer mode.
        /// </summary>
        private static readonly Random _random = new Random();
        /// <summary>
        /// The four sources are static, so every switch shares them; each instance still wraps them
        /// in its own Image through CreateGestureImage.
        /// </summary>
        private static readonly ImageSource OFF_IMAGE_DISABLED_SOURCE = ImageSource.FromFile("CheckboxNew_Green_DisabledOff.png");
        private static readonly ImageSource OFF_IMAGE_SOURCE = ImageSource.FromFile("CheckboxNew_Green_ActiveOff.png");
        private static readonly ImageSource ON_IMAGE_DISABLED_SOURCE = ImageSource.FromFile("CheckboxNew_Green_DisabledOn.png");
        private static readonly ImageSource ON_IMAGE_SOURCE = ImageSource.FromFile("CheckboxNew_Green_ActiveOn.png");
        private const int TOOLTIP_SIZE = 20;

        private readonly Disposer _disposer = new Disposer();

        private IMiriTroPanel _miriTroPanel;
        private MiriTroObjectMembers _miriTroObjectMembers;

        private Image _offImageDisabled;
        private Image _offImage;
        private Image _onImageDisabled;
        private Image _onImage;
        /// <summary>
        /// Written only by SetIsToggled, so a save mark and the Toggled event follow each real
        /// change.
        /// </summary>
        private bool _isToggled;
        private bool _isReadOnly;

        private string _toolTipText;
        private Label _label;
        private StackLayout _mainContent;
        private StackLayout _inputContent;
        private MiriTroGesturesContentView _input;
        private MiriTroGesturesContentView _toolTipImageContainer;
        private MiriTroObjectSaveStatus _saveStatus;
        private string _text;
        private Image _toolTipImage;

        public IMiriTroForm MiriTroForm => MiriTroPanel?.MiriTroForm;
        public IMiriTroPanel MiriTroPanel => _miriTroPanel;
        public IMiriTroObject MiriTroObject => this;
        public MiriTroObjectMembers MiriTroObjectMembers
        {
            get => _miriTroObjectMembers;
            set => SetMiriTroObjectMembers(value);
        }
        /// <summary>
        /// Assigning the current value still refreshes the images and accessibility, but it does
        /// not mark for save or raise Toggled.
        /// </summary>
        public bool IsToggled
        {
            get => _isToggled;
            set => SetIsToggled(value);
        }
        public bool IsReadOnly
        {
            get => _isReadOnly;
            set => SetIsReadOnly(value);
        }
        public IMiriTroObjectSaveStatus SaveStatus => _saveStatus;
        /// <summary>
        /// Order matters: UpdateToolTipText reads Text to decide whether the info icon may show,
        /// and UpdateAccessibility then picks the name and hint from the new values.
        /// </summary>
        public string Text
        {
            get => _text;
            set
            {
                _text = value;
                UpdateText();
                UpdateToolTipText();
                UpdateAccessibility();
            }
        }
        public string ToolTipText
        {
            get => _toolTipText;
            set
            {
                _toolTipText = value;
                UpdateToolTipText();
                UpdateAccessibility();
            }
        }

        /// <summary>
        /// Raised for programmatic changes as well as taps, because ConsumeData, DefaultValue and
        /// SetMiriTroObjectMembers all go through SetIsToggled.
        /// </summary>
        public event EventHandler<ToggledEventArgs> Toggled;

        public MiriTroSwitch(IMiriTroPanel miriTroPanel = null)
        {
            _saveStatus = new MiriTroObjectSaveStatus(this);
            _miriTroPanel = miriTroPanel;

            // Grid children with no row or column share one cell, so the four images sit on top of
            // each other and only opacity tells them apart.
            _offImageDisabled = CreateGestureImage(OFF_IMAGE_DISABLED_SOURCE);
            _offImage = CreateGestureImage(OFF_IMAGE_SOURCE);
            _onImageDisabled = CreateGestureImage(ON_IMAGE_DISABLED_SOURCE);
            _onImage = CreateGestureImage(ON_IMAGE_SOURCE);

            _inputContent = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Grid
                    {
                        Children =
                        {
                            _offImageDisabled,
                            _offImage,
                            _onImageDisabled,
                            _onImage,
                        },
                    },
                },
            };

            _input = new MiriTroGesturesContentView
            {
                Content = _inputContent,
            };
            _input.Accessibility()?.Set()?.ControlType(AccessibleControlTypes.CheckBox);
            _input.SetSinglePressed(OnTapped);

            _mainContent = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Children = { _input },
            };
              
            Content = _mainContent;

            // Sets the initial state before any object members arrive: left-aligned, with the off
            // image showing, because _isToggled starts false.
            SetAlignments(Alignments.CenterLeft);
            UpdateImages();
            UpdateAccessibility();

            // In developer mode with labels shown, each switch gets a random 75%-opaque background
            // so its bounds can be seen.
            if (SettingsManager.IsDeveloperMode.Value && SettingsManager.DeveloperShowLabels.Value)
            {
                BackgroundColor = Color.FromRgba(_random.NextDouble(), _random.NextDouble(), _random.NextDouble(), 0.75);
            }
        }

        /// <summary>
        /// Text is the preferred accessible name. When Text is blank, the tooltip becomes the name
        /// and no hint is set. For example, Text "Agree" with tooltip "Required" gives name "Agree"
        /// and hint "Required", while an empty Text gives name "Required" and a null hint.
        /// </summary>
        private void UpdateAccessibility()
        {
            var name = Text;
            string hint = null;

            if (string.IsNullOrWhiteSpace(name))
            {
                name = ToolTipText;
            }
            else
            {
                hint = ToolTipText;
            }
            
            _input.Accessibility()?.Set()?
                .Name(name)?
                .Value(IsToggled ? LocalizationManager.t("ON") : LocalizationManager.t("OFF"))?
                .Hint(hint);
        }

        /// <summary>
        /// Each cast expects the value to match the property type and throws otherwise; property
        /// types not listed here are ignored.
        /// </summary>
        void IMiriTroObject.SetUIProperty(ObjectPropertyTypes objectPropertyType, object value)
        {
            switch (objectPropertyType)
            {
                case ObjectPropertyTypes.TextAlignment:
                    SetAlignments((Alignments) value);
                    break;
                case ObjectPropertyTypes.Invisible:
                    IsVisible = !(bool) value;
                    break;
                case ObjectPropertyTypes.Enabled:
                    // Enabled is applied to _input and not to the view itself, so the override of
                    // OnPropertyChanged does not run, and the images have to be refreshed here.
                    _input.IsEnabled = (bool) value;
                    UpdateImages();
                    break;
                case ObjectPropertyTypes.Height:
                    HeightRequest = (int)value;
                    break;
                case ObjectPropertyTypes.DefaultValue:
                    // Only the strings "true" and "false" (in any case) are accepted, so "1" or a
                    // null value leaves the state unchanged. MarkToSave is called directly because
                    // SetIsToggled marks only when the value actually changes.
                    if (bool.TryParse((string) value, out var isToggled))
                    {
                        IsToggled = isToggled;
                        SaveStatus.MarkToSave();
                    }
                    break;
                case ObjectPropertyTypes.ToolTipText:
                    ToolTipText = (string)value;
                    break;
                case ObjectPropertyTypes.DisplayText:
                    Text = (string)value;
                    break;
                case ObjectPropertyTypes.ReadOnly:
                    IsReadOnly = (bool)value;
                    break;
            }
        }

        /// <summary>
        /// Trimmed, lower-cased "1", "true" or "t" count as on, and anything else, null included,
        /// counts as off; for example " TRUE " becomes "true" and turns the switch on. The save
        /// mark that SetIsToggled may have set is cleared, so loaded data does not count as an
        /// edit.
        /// </summary>
        void IMiriTroObject.ConsumeData(ConsumeDataContext context, JToken payloadData)
        {
            var text = payloadData.Value<string>()?.Trim().ToLower();
            IsToggled = text == "1" || text == "true" || text == "t";
            SaveStatus.ClearMarkToSave();
        }

        /// <summary>
        /// Needs MiriTroObjectMembers to be set, otherwise reading ObjectId throws; the "1"/"0"
        /// written here reads back correctly through ConsumeData.
        /// </summary>
        JObject IMiriTroObject.GeneratePayloadData()
        {
            return new JObject
            {
                ["Data"] = IsToggled ? "1" : "0",
                ["ID"] = MiriTroObjectMembers.ObjectId,
                ["ObjectTypeId"] = MiriTroObjectMembers.ObjectTypeId,
            };
        }

        void IMiriTroViewObject.AddChildObject(IMiriTroObject childObject)
        {
        }

        /// <summary>
        /// A fixed 40, whatever the content, even though SetMiriTroObjectMembers requests a height
        /// of 50.
        /// </summary>
        int? IMiriTroObject.CalcDefaultHeight()
        {
            return 40;
        }

        void IMiriTroViewObject.SetFocus()
        {
        }

        void IMiriTroObject.OnPanelCreationFinished()
        {
        }

        /// <summary>
        /// The label is created on the first non-empty text and appended to _inputContent after the
        /// Grid, so it sits beside the checkbox. An empty text only hides an existing label and
        /// never removes it.
        /// </summary>
        private void UpdateText()
        {
            if (string.IsNullOrEmpty(_text))
            {
                if(_label != null)
                {
                    _label.Text = _text;
                    _label.IsVisible = false;
                }
            }
            else
            {
                if(_label == null)
                {
                    _label = new Label
                    {
                        IsVisible = false,
                        VerticalTextAlignment = TextAlignment.Center,
                        FontSize = DEFAULT_FONT_SIZE,
                        TextColor = ThemeManager.Current.TextColorDim
                    };

                    _inputContent.Children.Add(_label);
                }

                _label.Text = _text;
                _label.IsVisible = true;
            }
        }

        /// <summary>
        /// The info icon shows only when there is tooltip text and Text is not blank. With a blank
        /// Text the tooltip already serves as the accessible name. The icon is built once, added to
        /// _mainContent after _input, and kept out of accessibility, since screen readers get the
        /// tooltip through the hint.
        /// </summary>
        private void UpdateToolTipText()
        {
            if(string.IsNullOrEmpty(_toolTipText) || string.IsNullOrWhiteSpace(Text))
            {
                if (_toolTipImageContainer != null)
                {
                    _toolTipImageContainer.IsVisible = false;
                }
            }
            else
            {
                if(_toolTipImageContainer == null)
                {
                    _toolTipImageContainer = new MiriTroGesturesContentView
                    {
                        VerticalOptions = LayoutOptions.Center,
                        Content = _toolTipImage = new Image
                        {
                            Margin = new Thickness(5),
                            Source = ImageSource.FromFile("CircleiBlue.png"),
                            WidthRequest = TOOLTIP_SIZE,
                            HeightRequest = TOOLTIP_SIZE,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center,
                        },
                    };

                    _toolTipImageContainer.SetSinglePressed(OnToolTipSinglePressed);

                    _mainContent.Children.Add(_toolTipImageContainer);
                    _toolTipImageContainer.Accessibility()?.Exclude();
                }

                _mainContent.IsVisible = true;
                _toolTipImageContainer.IsVisible = true;
            }
        }

        /// <summary>
        /// ToolTipText is checked again on the main thread, so clearing it before the callback runs
        /// shows no toast.
        /// </summary>
        private void OnToolTipSinglePressed(object sender)
        {
            Helpers.SafeBeginInvokeOnMainThread(() =>
            {
                if (!string.IsNullOrWhiteSpace(ToolTipText))
                {
                    AlertManager.DisplayToastNotification(ToolTipText, 3000);
                }
            });
        }

        private Image CreateGestureImage(ImageSource imageSource)
        {
            return new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Source = imageSource,
                WidthRequest = 25,
                HeightRequest = 25,
            };
        }

        /// <summary>
        /// Assigning members resets visibility, enabled state, height and toggle state. Turning a
        /// switch that was on back off goes through SetIsToggled, so it marks for save and raises
        /// Toggled.
        /// </summary>
        private void SetMiriTroObjectMembers(MiriTroObjectMembers value)
        {
            _miriTroObjectMembers = value;
            IsVisible = true;
            _input.IsEnabled = Helpers.DefaultEnabledValue;
            HeightRequest = 50;
            IsToggled = false;
        }

        /// <summary>
        /// End also mirrors both rows, so the checkbox sits at the right edge with the label and
        /// info icon to its left. Any value that is neither End nor Center, Start included, falls
        /// back to start alignment.
        /// </summary>
        private void SetAlignments(Alignments value)
        {
            if (value.Horizontal == TextAlignment.End)
            {
                _inputContent.HorizontalOptions = _mainContent.HorizontalOptions = LayoutOptions.End;
                _inputContent.FlowDirection = _mainContent.FlowDirection = FlowDirection.RightToLeft;
            }
            else if (value.Horizontal == TextAlignment.Center)
            {
                _inputContent.HorizontalOptions = _mainContent.HorizontalOptions = LayoutOptions.Center;
                _inputContent.FlowDirection = _mainContent.FlowDirection = FlowDirection.LeftToRight;
            }
            else
            {
                _inputContent.HorizontalOptions = _mainContent.HorizontalOptions = LayoutOptions.Start;
                _inputContent.FlowDirection = _mainContent.FlowDirection = FlowDirection.LeftToRight;
            }
        }

        /// <summary>
        /// The images and accessibility are refreshed even when the value is unchanged, so callers
        /// can use an assignment to resync the visuals.
        /// </summary>
        private void SetIsToggled(bool value)
        {
            if (_isToggled != value)
            {
                _isToggled = value;
                SaveStatus.MarkToSave();
                Toggled?.Invoke(this, new ToggledEventArgs(value));
            }

            UpdateImages();
            UpdateAccessibility();
        }

        private void SetIsReadOnly(bool value)
        {
            _isReadOnly = value;
            UpdateImages();
            UpdateAccessibility();
        }

        /// <summary>
        /// "Sensitive" means enabled and not read-only. The four conditions exclude each other, so
        /// exactly one image gets opacity 1; for example enabled, read-only and on shows only
        /// _onImageDisabled. Hiding by opacity keeps all four images in the layout.
        /// </summary>
        private void UpdateImages()
        {
            var isSensitive = _input.IsEnabled && !IsReadOnly;

            _offImageDisabled.Opacity = !isSensitive && !IsToggled ? 1 : 0;
            _offImage.Opacity = isSensitive && !IsToggled ? 1 : 0;
            _onImageDisabled.Opacity = !isSensitive && IsToggled ? 1 : 0;
            _onImage.Opacity = isSensitive && IsToggled ? 1 : 0;
        }

        /// <summary>
        /// A disabled or read-only input ignores taps. The state flips before the Click handler
        /// runs, so the handler sees the new value.
        /// </summary>
        private async void OnTapped(object sender)
        {
            if (_input == null || !_input.IsEnabled || IsReadOnly) return;

            await Helpers.InvokeUIAction(MiriTroForm, async () =>
            {
                IsToggled = !IsToggled;

                if (_miriTroObjectMembers != null)
                {
                    await _miriTroObjectMembers.InvokeHandlerAndEvent(this, EventTypes.Click);
                }
            });
        }

        protected override void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // When the view's own IsEnabled changes, a permission-level read-only forces _input
            // off; otherwise the images are resynced with the current state.
            if(propertyName == IsEnabledProperty.PropertyName)
            {
                if (_input.IsEnabled && this.IsPermissionReadOnly())
                {
                    _input.IsEnabled = false;
                }
                else
                {
                    UpdateImages();
                }
            }
        }

        string IMiriTroObject.PreProcessPropertyValue(ObjectPropertyTypes objectPropertyType, string value)
        {
            return value;
        }

        void IMiriTroObject.OnPropertyChanged(ObjectPropertyTypes objectPropertyType)
        {
        }

        /// <summary>
        /// The teardown runs only when _disposer.Dispose(this) returns true. Every field is passed
        /// to Helpers.Release afterwards, so no other member should be used after disposal.
        /// </summary>
        public void Dispose()
        {
            if (!_disposer.Dispose(this))
            {
                return;
            }

            _miriTroPanel = null;
            Helpers.Release(ref _saveStatus);
            Helpers.Release(ref _miriTroObjectMembers);
            Helpers.Release(ref _offImageDisabled);
            Helpers.Release(ref _offImage);
            Helpers.Release(ref _onImageDisabled);
            Helpers.Release(ref _onImage);
            Helpers.Release(ref _toolTipText);
            Helpers.Release(ref _label);
            Helpers.Release(ref _mainContent);
            Helpers.Release(ref _inputContent);
            Helpers.Release(ref _input);
            Helpers.Release(ref _toolTipImageContainer);
            Helpers.Release(ref _toolTipImage);
        }
    }
}

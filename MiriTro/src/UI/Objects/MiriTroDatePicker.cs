/*
 * Date and time input laid out as a three-column grid: a date picker, a time picker and an
 * optional switch that allows an empty value. Each picker change is merged into the single
 * _dateTime field, marks the object to save and, unless the DateTime setter is running, raises the
 * ValueChanged handler and event. Format and mode decide which pickers are visible and how they
 * span the columns. The switch visibility state decides whether a null value is allowed at all.
 * Server values come in through ConsumeData and go out from GeneratePayloadData as a string under
 * "Data", along with the object's ids.
 */
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using iOSSpecific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.UI.Objects;
using MiriTro.Utilities;

namespace MiriTro.UI.Objects
{
    [UsedImplicitly]
    public class MiriTroDatePicker : Grid, IMiriTroViewObject
    {
        /// <summary>
        /// Left margin of the time picker, which separates it from the date picker.
        /// </summary>
        private const int SPACING = 3;
        private IMiriTroPanel _miriTroPanel;
        public IMiriTroForm MiriTroForm => MiriTroPanel?.MiriTroForm;
        public IMiriTroPanel MiriTroPanel => _miriTroPanel;
        public IMiriTroObject MiriTroObject => this;
        public IMiriTroObjectSaveStatus SaveStatus => _saveStatus;
        bool IMiriTroObject.IsEnabled => IsEnabled;
        private DatePicker _datePicker;
        private MiriTroGesturesContentView _datePickerContainer;
        private TimePicker _timePicker;
        private MiriTroGesturesContentView _timePickerContainer;
        private MiriTroSwitch _nullDateSwitch;
        private MiriTroLabel _nullDateSwitchSpace;

        /// <summary>
        /// Invisible hides the switch; InvisibleReserveSpace hides it but shows a blank label of
        /// the same width in its column; Visible shows it and is the only state in which a null
        /// value is allowed.
        /// </summary>
        private enum NullDateSwitchVisibilities
        {
            Invisible,
            InvisibleReserveSpace,
            Visible
        };

        private bool CanHaveNullDate => _nullDateSwitchVisibility == NullDateSwitchVisibilities.Visible;

        /// <summary>
        /// Cleared while DateTime is being set in code, so the picker change notifications that
        /// this triggers do not raise ValueChanged.
        /// </summary>
        private bool _raiseChangedEvent = true;
        private MiriTroObjectMembers _miriTroObjectMembers;
        /// <summary>
        /// Combined date and time behind both pickers; it keeps its value while the control is
        /// null, so turning the date back on restores it.
        /// </summary>
        private DateTime _dateTime = System.DateTime.Now;
        private string _format;
        private Modes _mode = Modes.DateTime;
        private string _tooltipText;
        /// <summary>
        /// Starts true, but it only counts while null dates are allowed (see IsNullDate).
        /// </summary>
        private bool _isNullDate = true;
        private Color _textColor;
        private Color _backgroundColor;
        private NullDateSwitchVisibilities _nullDateSwitchVisibility;
        private MiriTroObjectSaveStatus _saveStatus;

        public MiriTroDatePicker(IMiriTroPanel miriTroPanel = null)
        {
            _saveStatus = new MiriTroObjectSaveStatus(this);
            _miriTroPanel = miriTroPanel;
            _datePicker = new DatePicker
            {
                Date = _dateTime
            };
            // The calendar icon is attached through MiriTroEntry's image source property on the
            // plain picker.
            _datePicker.SetValue(MiriTroEntry.ImageSourceProperty, MiriTroImageSource.ForImage("Calendar"));
            // On iOS the Date property only changes once the user finishes picking, so a single
            // change notification arrives instead of one per scroll step.
            iOSSpecific.DatePicker.SetUpdateMode(_datePicker.On<iOS>(), iOSSpecific.UpdateMode.WhenFinished);
            // The picker itself is kept out of accessibility; its container is described instead
            // in UpdateAccessibility.
            AccessibilityManager.Accessibility(_datePicker)?.Exclude();
            // The gesture container hosts the picker so that a single press can focus it (wired in
            // UpdateEnabledState).
            _datePickerContainer = new MiriTroGesturesContentView
            {
                Content = _datePicker
            };
            _timePicker = new TimePicker
            {
                Time = _dateTime.TimeOfDay,
                Margin = new Thickness(SPACING, 0, 0, 0)
            };
            _timePicker.SetValue(MiriTroEntry.ImageSourceProperty, MiriTroImageSource.ForImage("Clock (Time)"));
            iOSSpecific.TimePicker.SetUpdateMode(_timePicker.On<iOS>(), iOSSpecific.UpdateMode.WhenFinished);
            AccessibilityManager.Accessibility(_timePicker)?.Exclude();
            _timePickerContainer = new MiriTroGesturesContentView
            {
                Content = _timePicker
            };
            _nullDateSwitch = new MiriTroSwitch(miriTroPanel)
            {
                IsVisible = false,
                Margin = new Thickness(5, 0, 0, 0),
                WidthRequest = 30
            };
            _nullDateSwitch.Toggled += OnSwitchToggled;
            // Blank label with the switch's margin and width that holds the switch's space when
            // the space is reserved but the switch is hidden.
            _nullDateSwitchSpace = new MiriTroLabel(miriTroPanel)
            {
                IsVisible = false,
                Margin = _nullDateSwitch.Margin,
                WidthRequest = _nullDateSwitch.WidthRequest
            };
            ColumnSpacing = 0;
            // Date and time share the width 5:4; the third column is sized to the switch or its
            // placeholder.
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            Children.Add(_datePickerContainer, 0, 0);
            Children.Add(_timePickerContainer, 1, 0);
            // The placeholder and the switch share column 2, and SetNullDateSwitchVisibility shows
            // at most one of them.
            Children.Add(_nullDateSwitchSpace, 2, 0);
            Children.Add(_nullDateSwitch, 2, 0);
            // This BackgroundColor is the class's own member, which colours the two pickers rather
            // than the grid.
            BackgroundColor = ThemeManager.Current.FormBackgroundColor;
            TextColor = ThemeManager.Current.TextColor;
            // One handler serves both pickers and filters on the Date and Time property names.
            _datePicker.PropertyChanged += OnPropertyChanged;
            _timePicker.PropertyChanged += OnPropertyChanged;
            UpdateEnabledState();
        }

        /// <summary>
        /// Reacts to the grid's own IsEnabled changes, so the pickers and the switch follow the
        /// control's enabled state.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(IsEnabled))
            {
                UpdateEnabledState();
            }
        }

        /// <summary>
        /// Focusing the picker opens its selection; the call is posted to the main thread, where
        /// view changes have to run.
        /// </summary>
        private void OnSinglePressedDate(object obj)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _datePicker.Focus();
            });
        }

        private void OnSinglePressedTime(object obj)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _timePicker.Focus();
            });
        }

        /// <summary>
        /// async void event handler: exceptions are caught and logged here because no caller can
        /// observe them.
        /// </summary>
        private async void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == DatePicker.DateProperty.PropertyName ||
                    e.PropertyName == TimePicker.TimeProperty.PropertyName)
                {
                    await PickerValueChanged(sender);
                }
            }
            catch (Exception ex)
            {
                LogManager.Error(ex, "DatePicker value changed", true);
            }
        }

        /// <summary>
        /// Runs for user edits of either picker and for switch toggles, and merges only the part
        /// that changed into _dateTime. For example, if _dateTime is day D at 14:30 and the date
        /// picker changes to day E, the result is day E at 14:30. For the switch neither branch
        /// matches, so _dateTime keeps its value.
        /// </summary>
        private async Task PickerValueChanged(object sender)
        {
            // Marking also happens for changes made through the DateTime setter, which suppresses
            // only the event; ConsumeData clears the mark again afterwards.
            SaveStatus.MarkToSave();
            if (sender == _datePicker)
            {
                _dateTime = _datePicker.Date + _dateTime.TimeOfDay;
            }
            else if (sender == _timePicker)
            {
                _dateTime = _dateTime.Date + _timePicker.Time;
            }
            UpdateAccessibility();
            if (_raiseChangedEvent)
            {
                // The handler and event run inside the form's UI action wrapper with a delayed
                // progress indicator, and only when members are present.
                await Helpers.InvokeUIAction(MiriTroForm, async () =>
                {
                    if (_miriTroObjectMembers != null)
                    {
                        await _miriTroObjectMembers.InvokeHandlerAndEvent(this, EventTypes.ValueChanged);
                    }
                }, ProgressTypes.Delayed, true, false);
            }
        }

        /// <summary>
        /// The switch reads on when a date is set; turning it off makes the value null and disables
        /// the pickers. It also fires when the IsNullDate setter changes IsToggled, and then the
        /// setter returns early because the field already matches.
        /// </summary>
        private async void OnSwitchToggled(object sender, ToggledEventArgs e)
        {
            if (_nullDateSwitch == null)
            {
                return;
            }
            try
            {
                IsNullDate = !_nullDateSwitch.IsToggled;
                UpdateEnabledState();
                await PickerValueChanged(_nullDateSwitch);
            }
            catch (Exception ex)
            {
                LogManager.Error(ex, "DatePicker null date toggled", true);
            }
        }

        /// <summary>
        /// Assigning members resets the control to its defaults. Setting the switch to Invisible
        /// also means IsNullDate reads false, so the stored date is shown again.
        /// </summary>
        public MiriTroObjectMembers MiriTroObjectMembers
        {
            get => _miriTroObjectMembers;
            set
            {
                _miriTroObjectMembers = value;
                IsVisible = true;
                TextColor = Color.Black;
                IsEnabled = Helpers.DefaultEnabledValue;
                UpdateFormat("");
                UpdateMode(Modes.DateTime);
                SetNullDateSwitchVisibility(NullDateSwitchVisibilities.Invisible);
            }
        }

        /// <summary>
        /// Stored and forwarded to both pickers.
        /// </summary>
        public Color TextColor
        {
            get => _textColor;
            set
            {
                _textColor = value;
                if (_datePicker != null)
                {
                    _datePicker.TextColor = value;
                }
                if (_timePicker != null)
                {
                    _timePicker.TextColor = value;
                }
            }
        }

        /// <summary>
        /// Hides the grid's inherited BackgroundColor, so assigning it colours only the pickers.
        /// </summary>
        public Color BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                _backgroundColor = value;
                if (_datePicker != null)
                {
                    _datePicker.BackgroundColor = value;
                }
                if (_timePicker != null)
                {
                    _timePicker.BackgroundColor = value;
                }
            }
        }

        public void SetUIProperty(ObjectPropertyTypes objectPropertyType, object value)
        {
            switch (objectPropertyType)
            {
                case ObjectPropertyTypes.Invisible:
                    IsVisible = !(bool)value;
                    break;
                case ObjectPropertyTypes.ForegroundColor:
                    TextColor = (Color)value;
                    break;
                case ObjectPropertyTypes.Enabled:
                    IsEnabled = (bool)value;
                    break;
                case ObjectPropertyTypes.Format:
                    UpdateFormat((string)value);
                    break;
                // A default value counts as a pending change, so it gets saved even without user
                // input.
                case ObjectPropertyTypes.DefaultValue:
                    DateTime = Helpers.GetDefaultDateTime((string)value);
                    SaveStatus.MarkToSave();
                    break;
                case ObjectPropertyTypes.ShowCheckBox:
                    // Matched after trimming and lower-casing, so " TRUE " selects Visible; any
                    // other text, or null, leaves the switch state as it is.
                    switch (value?.ToString()?.Trim()?.ToLower())
                    {
                        case "true":
                            SetNullDateSwitchVisibility(NullDateSwitchVisibilities.Visible);
                            break;
                        case "false":
                            SetNullDateSwitchVisibility(NullDateSwitchVisibilities.Invisible);
                            break;
                        case "false (hidden + resized)":
                            SetNullDateSwitchVisibility(NullDateSwitchVisibilities.InvisibleReserveSpace);
                            break;
                    }
                    break;
                case ObjectPropertyTypes.Mode:
                    UpdateMode((Modes)value);
                    break;
                case ObjectPropertyTypes.ToolTipText:
                    _tooltipText = (string)value;
                    UpdateAccessibility();
                    break;
            }
        }

        /// <summary>
        /// Loads a server value without raising ValueChanged and then clears the save mark that the
        /// picker updates set. Blank, null or unparsable input turns into null when null dates are
        /// allowed; otherwise the current value is kept. The CanHaveNullDate check keeps the
        /// DateTime setter from being handed a null value it would reject.
        /// </summary>
        public void ConsumeData(ConsumeDataContext context, JToken payloadData)
        {
            DateTime? dateTime = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(payloadData.Value<string>()))
                {
                    dateTime = payloadData.Value<DateTime?>();
                }
            }
            catch
            {
            }
            if (dateTime != null)
            {
                DateTime = payloadData.Value<DateTime>();
            }
            else if (CanHaveNullDate)
            {
                DateTime = null;
            }
            SaveStatus.ClearMarkToSave();
        }

        /// <summary>
        /// Effective null state: false whenever null dates are not allowed, so hiding the switch
        /// brings the stored date back without touching _isNullDate.
        /// </summary>
        private bool IsNullDate
        {
            get => CanHaveNullDate && _isNullDate;
            // Setting true throws unless the switch is Visible. The field is written before
            // IsToggled, so the Toggled handler triggered by that write sees no change.
            set
            {
                if (_isNullDate == value)
                {
                    return;
                }
                if (value && !CanHaveNullDate)
                {
                    throw new ArgumentNullException("Date time not allowed to be null");
                }
                _isNullDate = value;
                if (_nullDateSwitch != null)
                {
                    _nullDateSwitch.IsToggled = !value;
                }
            }
        }

        public DateTime? DateTime
        {
            // In Time mode the date part is replaced by today's date: a stored value of day D at
            // 09:15 reads as today at 09:15.
            get => IsNullDate ? null : _mode == Modes.Time ? System.DateTime.Today + _dateTime.TimeOfDay : _dateTime;
            set
            {
                try
                {
                    // The picker writes below fire PickerValueChanged while this flag is off, so
                    // they merge into _dateTime and mark to save without raising the event. The
                    // finally block restores the flag even when IsNullDate throws for a null value
                    // that is not allowed.
                    _raiseChangedEvent = false;
                    IsNullDate = value == null;
                    // For a null value the pickers keep showing the previous date and time.
                    if (!IsNullDate)
                    {
                        if (_datePicker != null)
                        {
                            _datePicker.Date = (DateTime)value?.Date;
                        }
                        if (_timePicker != null)
                        {
                            _timePicker.Time = (TimeSpan)value?.TimeOfDay;
                        }
                        // Overwrites whatever the picker handlers merged with the exact value that
                        // was passed in.
                        _dateTime = (DateTime)value;
                    }
                }
                finally
                {
                    _raiseChangedEvent = true;
                }
                UpdateAccessibility();
            }
        }

        /// <summary>
        /// The pickers are usable only when the control is enabled and holds a date, and
        /// single-press focusing is removed while they are disabled. The switch follows only
        /// IsEnabled, so the user can turn a null value back into a date.
        /// </summary>
        private void UpdateEnabledState()
        {
            if (_datePicker != null)
            {
                _datePicker.IsEnabled = IsEnabled && !IsNullDate;
                _datePickerContainer.SetSinglePressed(_datePicker.IsEnabled ? OnSinglePressedDate : null);
            }
            if (_timePicker != null)
            {
                _timePicker.IsEnabled = IsEnabled && !IsNullDate;
                _timePickerContainer.SetSinglePressed(_timePicker.IsEnabled ? OnSinglePressedTime : null);
            }
            if (_nullDateSwitch != null)
            {
                _nullDateSwitch.IsReadOnly = !IsEnabled;
            }
            UpdateAccessibility();
        }

        /// <summary>
        /// Date mode sends only the date part, at midnight. DateTime and Time send the full value,
        /// and in Time mode the date part is today's because the getter supplies it. Ids are added
        /// only when members are set.
        /// </summary>
        public JObject GeneratePayloadData()
        {
            JObject result = new JObject();
            DateTime? dateTime = DateTime;
            switch (_mode)
            {
                case Modes.Date:
                    result["Data"] = Helpers.ChangeType<string>(dateTime?.Date);
                    break;
                case Modes.DateTime:
                default:
                    result["Data"] = Helpers.ChangeType<string>(dateTime);
                    break;
                case Modes.Time:
                    result["Data"] = Helpers.ChangeType<string>(dateTime);
                    break;
            }
            if (MiriTroObjectMembers != null)
            {
                result["ID"] = MiriTroObjectMembers.ObjectId;
                result["ObjectTypeId"] = MiriTroObjectMembers.ObjectTypeId;
            }
            return result;
        }

        public void AddChildObject(IMiriTroObject childObject)
        {
        }

        public int? CalcDefaultHeight()
        {
            return 40;
        }

        public void SetFocus()
        {
        }

        private void UpdateFormat(string format)
        {
            _format = format;
            RefreshDisplayStyle();
        }

        private void UpdateMode(Modes mode)
        {
            _mode = mode;
            RefreshDisplayStyle();
        }

        /// <summary>
        /// The date picker format comes from the configured format text, and the time picker always
        /// uses the short-time pattern "t". Date-only and month/year formats hide the time, Date
        /// mode hides the time, and Time mode hides the date; if both end up hidden, the date is
        /// shown. For example, "Short Date" in Time mode hides both, so only the date is shown and
        /// it spans two columns.
        /// </summary>
        private void RefreshDisplayStyle()
        {
            _datePicker.Format = Converters.GetDateFormatFromString(_format);
            _timePicker.Format = "t";
            bool showDate = true, showTime = true;
            string format = (_format ?? "").Trim().ToLower();
            if (format == "long date" || format == "long month/year" || format == "short month/year" || format == "short date")
            {
                showTime = false;
            }
            switch (_mode)
            {
                case Modes.Date:
                    showTime = false;
                    break;
                case Modes.Time:
                    showDate = false;
                    break;
            }
            if (showDate == false && showTime == false)
            {
                showDate = true;
            }
            if (_datePickerContainer != null &&
                _timePickerContainer != null)
            {
                _datePickerContainer.IsVisible = showDate;
                _timePickerContainer.IsVisible = showTime;
                // A picker shown alone spans both star columns, and a lone time picker moves to
                // column 0.
                if (showDate)
                {
                    SetColumnSpan(_datePickerContainer, showTime ? 1 : 2);
                }
                if (showTime)
                {
                    SetColumn(_timePickerContainer, showDate ? 1 : 0);
                    SetColumnSpan(_timePickerContainer, showDate ? 1 : 2);
                }
            }
        }

        public void OnPanelCreationFinished()
        {
        }

        string IMiriTroObject.PreProcessPropertyValue(ObjectPropertyTypes objectPropertyType, string value)
        {
            return value;
        }

        /// <summary>
        /// Only DisplayFieldName changes are treated as needing a save.
        /// </summary>
        void IMiriTroObject.OnPropertyChanged(ObjectPropertyTypes objectPropertyType)
        {
            switch (objectPropertyType)
            {
                case ObjectPropertyTypes.DisplayFieldName:
                    SaveStatus.MarkToSave();
                    break;
            }
        }

        /// <summary>
        /// Describes the containers rather than the excluded pickers: an enabled date picker reads
        /// as a combo box, an enabled time picker as a spinner, and either one as plain text when
        /// disabled. Values come from _dateTime, so a null value still announces the retained date
        /// and time.
        /// </summary>
        private void UpdateAccessibility()
        {
            if (_nullDateSwitch != null)
            {
                _nullDateSwitch.ToolTipText = _tooltipText;
            }
            if (_datePickerContainer != null)
            {
                AccessibilityManager.Accessibility(_datePickerContainer)?.Set()?
                    .ControlType(_datePicker.IsEnabled ? AccessibleControlTypes.ComboBox : AccessibleControlTypes.Text)?
                    .Name(_tooltipText)?
                    .Value(_dateTime.ToShortDateString());
            }
            if (_timePickerContainer != null)
            {
                AccessibilityManager.Accessibility(_timePickerContainer)?.Set()?
                    .ControlType(_timePicker.IsEnabled ? AccessibleControlTypes.Spinner : AccessibleControlTypes.Text)?
                    .Name(_tooltipText)?
                    .Value(_dateTime.ToShortTimeString());
            }
        }

        /// <summary>
        /// The state is stored before the null check, so CanHaveNullDate is correct even without
        /// the views. Enabled state is re-applied afterwards because IsNullDate depends on the new
        /// state.
        /// </summary>
        private void SetNullDateSwitchVisibility(NullDateSwitchVisibilities value)
        {
            _nullDateSwitchVisibility = value;
            if (_nullDateSwitch == null || _nullDateSwitchSpace == null)
            {
                return;
            }
            switch (value)
            {
                case NullDateSwitchVisibilities.Visible:
                    _nullDateSwitchSpace.IsVisible = false;
                    _nullDateSwitch.IsVisible = true;
                    break;
                case NullDateSwitchVisibilities.Invisible:
                    _nullDateSwitchSpace.IsVisible = false;
                    _nullDateSwitch.IsVisible = false;
                    break;
                case NullDateSwitchVisibilities.InvisibleReserveSpace:
                    _nullDateSwitchSpace.IsVisible = true;
                    _nullDateSwitch.IsVisible = false;
                    break;
            }
            UpdateEnabledState();
        }

        private readonly Disposer _disposer = new Disposer();

        /// <summary>
        /// Picker and switch handlers are unhooked before release, so later notifications from
        /// those views no longer reach this object.
        /// </summary>
        public void Dispose()
        {
            if (!_disposer.Dispose(this))
            {
                return;
            }
            _miriTroPanel = null;
            Helpers.Release(ref _datePickerContainer);
            Helpers.Release(ref _timePickerContainer);
            Helpers.Release(ref _nullDateSwitchSpace);
            Helpers.Release(ref _miriTroObjectMembers);
            Helpers.Release(ref _saveStatus);
            if (_datePicker != null)
            {
                _datePicker.PropertyChanged -= OnPropertyChanged;
                Helpers.Release(ref _datePicker);
            }
            if (_timePicker != null)
            {
                _timePicker.PropertyChanged -= OnPropertyChanged;
                Helpers.Release(ref _timePicker);
            }
            if (_nullDateSwitch != null)
            {
                _nullDateSwitch.Toggled -= OnSwitchToggled;
                Helpers.Release(ref _nullDateSwitch);
            }
        }
    }
}

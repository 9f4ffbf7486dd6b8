/*
 * Wraps a TimePicker in a gesture container so that one press focuses it, and keeps a full
 * DateTime whose date part survives time edits. Changes to the picker's Time are observed through
 * PropertyChanged and merged into _dateTime. The ValueChanged handler runs only for edits made in
 * the picker, because the DateTime setter turns off _raiseChangedEvent while it pushes a value in.
 * The view's IsEnabled flows into the picker, the tap handler and the accessible control type.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.Utilities;
using Newtonsoft.Json.Linq;
using static MiriTro.Managers.AccessibilityManager;
using TimePicker = Xamarin.Forms.TimePicker;

namespace MiriTro.UI.Objects
{
    public class MiriTroTimePicker : ContentView, IMiriTroViewObject, IDisposable
    {
        private readonly Disposer _disposer = new Disposer();

        private MiriTroObjectMembers _miriTroObjectMembers;
        private DateTime _dateTime;
        private string _tooltipText;
        private TimePicker _timePicker;
        private MiriTroGesturesContentView _timePickerContainer;
        private IMiriTroPanel _miriTroPanel;
        private MiriTroObjectSaveStatus _saveStatus;
        /// <summary>
        /// True except while the DateTime setter runs, so assigning DateTime from code never raises
        /// ValueChanged.
        /// </summary>
        private bool _raiseChangedEvent = true;

        public IMiriTroForm MiriTroForm => MiriTroPanel?.MiriTroForm;
        public IMiriTroPanel MiriTroPanel => _miriTroPanel;
        public IMiriTroObject MiriTroObject => this;
        public MiriTroObjectMembers MiriTroObjectMembers
        {
            get => _miriTroObjectMembers;
            set => Init(value);
        }
        public IMiriTroObjectSaveStatus SaveStatus => _saveStatus;
        public DateTime DateTime
        {
            get => _dateTime;
            // Setting Time raises PropertyChanged synchronously, and PickerValueChanged checks the
            // flag before its first await, so that check still sees false. The finally block
            // restores the flag even if the assignment throws. If the time of day is unchanged, no
            // notification fires and only _dateTime is updated.
            set
            {
                try
                {
                    _raiseChangedEvent = false;
                    _dateTime = value;
                    if (_timePicker != null)
                    {
                        _timePicker.Time = value.TimeOfDay;
                    }
                }
                finally
                {
                    _raiseChangedEvent = true;
                }
            }
        }

        public MiriTroTimePicker(IMiriTroPanel miriTroPanel = null)
        {
            this._miriTroPanel = miriTroPanel;
            _saveStatus = new MiriTroObjectSaveStatus(this);

            // The view itself is hidden from screen readers; UpdateAccessibility describes the
            // container instead.
            this.Accessibility()?.Exclude();

            // Create Control
            _timePicker = new TimePicker()
            {
                Format = "t",
                BackgroundColor = ThemeManager.Current.FormBackgroundColor
            };
            _timePicker.Accessibility()?.Exclude();
            _timePicker.SetValue(MiriTroEntry.ImageSourceProperty, MiriTroImageSource.ForImage("Clock (Time)")); // Setting a default image
            // On iOS, Time updates while the wheel moves and not only on confirmation, so each
            // step runs PickerValueChanged.
            _timePicker.On<iOS>().SetUpdateMode(UpdateMode.Immediately);

            // Dispose removes this subscription before releasing the picker.
            _timePicker.PropertyChanged += OnPropertyChanged;

            _timePickerContainer = new MiriTroGesturesContentView
            {
                Content = _timePicker
            };

            this.Content = _timePickerContainer;

            UpdateGestures();
            UpdateAccessibility();

            // The picker starts at midnight, so this assignment fires a Time change, but the
            // setter suppresses it and construction raises no ValueChanged.
            DateTime = DateTime.Now;
        }

        /// <summary>
        /// Setting IsEnabled reaches UpdateGestures through the override only when the value
        /// changes, so the explicit call covers the unchanged case. The black text color replaces
        /// any ForegroundColor set earlier.
        /// </summary>
        private void Init(MiriTroObjectMembers value)
        {
            _miriTroObjectMembers = value;

            IsVisible = true;
            _timePicker.TextColor = Color.Black;
            IsEnabled = Helpers.DefaultEnabledValue;
            UpdateGestures();
        }

        /// <summary>
        /// An async void handler: exceptions are logged here because nothing awaits this method.
        /// </summary>
        private async void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if(e.PropertyName == "Time")
                {
                    await PickerValueChanged();
                }
            }
            catch (Exception ex)
            {
                LogManager.Error(ex, "TimerPicker value changed");
            }
        }

        private async Task PickerValueChanged()
        {
            // Keeps the date and takes the time from the picker; for example 09:00 on a given day,
            // changed in the picker to 17:45, becomes 17:45 on that same day.
            _dateTime = _dateTime.Date + _timePicker.Time;

            UpdateAccessibility();

            if (_raiseChangedEvent)
            {
                await Helpers.InvokeUIAction(MiriTroForm, async () =>
                {
                    if (_miriTroObjectMembers != null)
                    {
                        await _miriTroObjectMembers.InvokeHandlerAndEvent(this, EventTypes.ValueChanged);
                    }
                });
            }
        }

        /// <summary>
        /// Property types not listed here are ignored, and each cast expects the matching type.
        /// </summary>
        public void SetUIProperty(ObjectPropertyTypes objectPropertyType, object value)
        {
            switch (objectPropertyType)
            {
                case ObjectPropertyTypes.Enabled:
                    IsEnabled = (bool)value;
                    break;
                case ObjectPropertyTypes.ForegroundColor:
                    _timePicker.TextColor = (Color)value;
                    break;
                case ObjectPropertyTypes.ToolTipText:
                    _tooltipText = (string)value;
                    UpdateAccessibility();
                    break;
                case ObjectPropertyTypes.Invisible:
                    IsVisible = !(bool)value;
                    break;
            }
        }

        /// <summary>
        /// A null payload value leaves DateTime unchanged; SaveStatus is not touched here.
        /// </summary>
        public void ConsumeData(ConsumeDataContext context, JToken payloadData)
        {
            var value = payloadData.Value<DateTime?>();
            if (value != null)
            {
                DateTime = value.Value;
            }
        }

        protected override void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(this.IsEnabled))
            {
                UpdateGestures();
                UpdateAccessibility();
            }
        }

        /// <summary>
        /// Passing null removes the single-press handler, so a disabled picker cannot be focused by
        /// a tap.
        /// </summary>
        private void UpdateGestures()
        {
            _timePicker.IsEnabled = IsEnabled;

            _timePickerContainer.SetSinglePressed(IsEnabled ? OnSinglePressed : null);
        }

        private void OnSinglePressed(object obj)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _timePicker.Focus();
            });
        }

        /// <summary>
        /// Needs MiriTroObjectMembers to be set; the full DateTime, date included, is written as a
        /// string through Helpers.ChangeType.
        /// </summary>
        public JObject GeneratePayloadData()
        {
            return new JObject
            {
                ["Data"] = Helpers.ChangeType<string>(DateTime),
                ["ID"] = MiriTroObjectMembers.ObjectId,
                ["ObjectTypeId"] = MiriTroObjectMembers.ObjectTypeId,
            };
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

        /// <summary>
        /// When enabled the container is announced as a button, and when disabled as plain text;
        /// the tooltip is the name and the short time is the value.
        /// </summary>
        private void UpdateAccessibility()
        {
            _timePickerContainer.Accessibility()?.Set()?
                .ControlType(IsEnabled ? AccessibleControlTypes.Button : AccessibleControlTypes.Text)?
                .Name(_tooltipText)?
                .Value(DateTime.ToShortTimeString());
        }

        public void Dispose()
        {
            if (!_disposer.Dispose(this))
            {
                return;
            }

            _miriTroPanel = null;
            Helpers.Release(ref _miriTroObjectMembers);
            Helpers.Release(ref _timePickerContainer);
            Helpers.Release(ref _saveStatus);

            if(_timePicker != null)
            {
                _timePicker.PropertyChanged -= OnPropertyChanged;
                Helpers.Release(ref _timePicker);
            }
        }
    }
}

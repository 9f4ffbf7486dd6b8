/*
 * Wraps a Xamarin.Forms input control of type T in a ContentView so a panel can configure it, fill
 * it from payload data and read it back. Server settings arrive through SetUIProperty and are
 * routed to properties that forward to the inner control. Data arrives through ConsumeData and
 * leaves through GeneratePayloadData. Each text change of the inner control returns through its
 * PropertyChanged handler, where OnTextChanged filters or masks the text, marks the object for
 * saving and raises TextChanged. RaiseCompleted raises Completed and then the form's EditEnded
 * event, and Dispose releases the inner control and the shared members.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.Utilities;

namespace MiriTro.UI.Objects
{
    public abstract partial class MiriTroInputView<T> : ContentView, IMiriTroTextBox where T : InputView, new()
    {
        /// <summary>
        /// Guards the check-and-set of _onCompleting in OnCompleted, so only one completion pass
        /// can start at a time.
        /// </summary>
        private readonly object _lockObj = new object();
        private MiriTroObjectMembers _miriTroObjectMembers;
        /// <summary>
        /// True while a completion pass is running; further RaiseCompleted calls return at once
        /// until it finishes.
        /// </summary>
        private bool _onCompleting;
        private readonly bool _updateAccessibility;
        /// <summary>
        /// Last accepted text. OnTextChanged reverts to it when OnPreprocessText rejects a change,
        /// and compares against it to decide whether anything really changed.
        /// </summary>
        private string _prevText;
        private string _placeHolder;
        private bool _displayPlaceholder = true;

        private IMiriTroPanel _miriTroPanel;
        private MiriTroObjectSaveStatus _saveStatus;
        private readonly Disposer _disposer = new Disposer();
        private T _input;
        /// <summary>
        /// Used only to reformat DateTime data, and it takes effect the next time Text is set.
        /// </summary>
        private string _format;
        private bool _initialized;

        private IAccessibilityController _accessibilityBoundToInput;

        public IMiriTroForm MiriTroForm => MiriTroPanel?.MiriTroForm;
        public IMiriTroPanel MiriTroPanel => _miriTroPanel;

        public IMiriTroObject MiriTroObject => this;

        public IMiriTroObjectSaveStatus SaveStatus => _saveStatus;

        public MiriTroObjectMembers MiriTroObjectMembers
        {
            get => _miriTroObjectMembers;
            set
            {
                SetMiriTroObjectMembers(value);

                // SetMiriTroObjectMembers resets Text to empty, which runs OnTextChanged and can
                // mark the object for saving, so the mark is cleared only after it returns.
                SaveStatus.ClearMarkToSave();
            }
        }

        public virtual string Text
        {
            // Returns null when there is no inner control.
            get => Input?.Text;
            set
            {
                if (Input == null)
                {
                    return;
                }

                string displayValue = value;
                // For DateTime data the incoming value is parsed and rewritten with _format; a
                // null _format gives DateTime's general format.
                if (MiriTroObjectMembers?.DataType == DataTypes.DateTime)
                {
                    // If the conversion throws, displayValue keeps the raw string and that is
                    // shown unchanged.
                    try
                    {
                        displayValue = Helpers.ChangeType<DateTime>(displayValue).ToString(_format);
                    }
                    catch
                    {
                    }
                }

                // Assigning the inner control's text raises its PropertyChanged, which leads to
                // OnTextChanged.
                Input.Text = displayValue;
            }
        }

        public string Placeholder
        {
            get => _placeHolder;
            set
            {
                _placeHolder = value;
                // _placeHolder keeps the value even when ShouldDisplayPlaceholder hides it, so it
                // can be restored when the state changes.
                UpdatePlaceHolder();
                UpdateAccessibility();
            }
        }

        public bool DisplayPlaceholder
        {
            get => _displayPlaceholder;
            set
            {
                _displayPlaceholder = value;
                UpdatePlaceHolder();
            }
        }

        public bool IsReadOnly
        {
            get => Input?.IsReadOnly ?? false;
            set
            {
                if (Input == null)
                {
                    return;
                }

                Input.IsReadOnly = value;
                // The read-only state feeds ShouldDisplayPlaceholder, so the placeholder is
                // recomputed after the control changes.
                UpdatePlaceHolder();
                UpdateAccessibility();
            }
        }

        public Color TextColor
        {
            // Without an inner control, this reports the default of Entry's text colour property.
            get => Input?.TextColor ?? (Color) Entry.TextColorProperty.DefaultValue;
            set
            {
                if (Input == null)
                {
                    return;
                }

                Input.TextColor = value;
            }
        }

        public Keyboard Keyboard
        {
            get => Input?.Keyboard ?? (Keyboard)InputView.KeyboardProperty.DefaultValue;
            set
            {
                if (Input == null)
                {
                    return;
                }

                Input.Keyboard = value;
            }
        }

        public event EventHandler Completed;
        public event EventHandler TextChanged;

        protected T Input => _input;

        public MiriTroInputView(IMiriTroPanel miriTroPanel, bool updateAccessibility)
        {
            _updateAccessibility = updateAccessibility;

            // Init input & content
            _input = new T();
            // The inner control must exist before the forwarding setters below run; TextColor
            // writes to it directly and BackgroundColor reaches it through OnPropertyChanged.
            Content = _input;

            // Init save status
            _saveStatus = new MiriTroObjectSaveStatus(this);

            // Init panel
            _miriTroPanel = miriTroPanel;

            // Init visibility
            IsVisible = true;

            // Init transparency
            InputTransparent = false;

            // Add Event handlers
            _input.PropertyChanged += OnPropertyChanged;

            // Init keyboard type
            _input.Keyboard = Keyboard.Plain;

            // Init background
            BackgroundColor = ThemeManager.Current.FormBackgroundColor;

            // Init color
            TextColor = ThemeManager.Current.TextColor;

            // Init accessibility
            if (_updateAccessibility)
            {
                // The inner control is announced as an entry and the wrapper as a label, and
                // UpdateAccessibility then fills in their current state.
                AccessibilityManager.Accessibility(_input)?.Set()?.ControlType(AccessibleControlTypes.Entry);
                AccessibilityManager.Accessibility(this)?.Set()?.ControlType(AccessibleControlTypes.Label);
                UpdateAccessibility();
            }
        }

        /// <summary>
        /// Handles the inner control's property changes, acting only on Text: it refreshes
        /// accessibility first and then runs the text pipeline.
        /// </summary>
        protected void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Text")
            {
                UpdateAccessibility();

                OnTextChanged();
            }
        }

        public virtual void SetUIProperty(ObjectPropertyTypes objectPropertyType, object value)
        {
            switch (objectPropertyType)
            {
                case ObjectPropertyTypes.DisplayText:
                    Text = (string)value;
                    break;

                case ObjectPropertyTypes.Invisible:
                    // Invisible is the inverse of IsVisible.
                    IsVisible = (bool)value == false;
                    break;

                case ObjectPropertyTypes.ForegroundColor:
                    TextColor = (Color)value;
                    break;

                case ObjectPropertyTypes.Enabled:
                    // Permission-based read-only overrides a request to enable.
                    IsEnabled = (bool)value && !this.IsPermissionReadOnly();
                    break;

                case ObjectPropertyTypes.KeyboardTypes:
                    Keyboard = Helpers.ParseKeyboardType((string)value);
                    break;

                case ObjectPropertyTypes.ToolTipText:
                    Placeholder = (string)value;
                    break;

                case ObjectPropertyTypes.DefaultValue:
                    // Non-string defaults are shown through ToString and pass through the same
                    // DateTime reformatting as other text.
                    Text = value.ToString();
                    break;

                case ObjectPropertyTypes.DisplayPlaceholder:
                    DisplayPlaceholder = (bool)value;
                    break;

                case ObjectPropertyTypes.Format:
                    // Only stored here; the current text is not reformatted until Text is set
                    // again.
                    _format = (string)value;
                    break;

                case ObjectPropertyTypes.ReadOnly:
                    IsReadOnly = (bool)value;
                    break;
            }
        }

        public void ConsumeData(ConsumeDataContext context, JToken payloadData)
        {
            // Placeholders in the payload string are resolved before display. The save mark raised
            // by the resulting text change is then cleared, so loaded data is not counted as an
            // edit.
            Text = context.ResolvePlaceholders(payloadData.Value<string>(), true);

            SaveStatus.ClearMarkToSave();
        }

        /// <summary>
        /// MiriTroObjectMembers must be set, since its IDs are read without a null check.
        /// </summary>
        public JObject GeneratePayloadData()
        {
            JObject result = new JObject()
            {
                ["Data"] = Text,
                ["ID"] = MiriTroObjectMembers.ObjectId,
                ["ObjectTypeId"] = MiriTroObjectMembers.ObjectTypeId,
            };

            return result;
        }

        public void AddChildObject(IMiriTroObject childObject)
        {
        }

        public virtual int? CalcDefaultHeight()
        {
            // Fixed default height that subclasses can override.
            return 40;
        }

        public virtual void SetFocus()
        {
            _input.Focus();
        }

        public void OnPanelCreationFinished()
        {
            _initialized = true;
        }

        public void RaiseCompleted()
        {
            OnCompleted(this, EventArgs.Empty);
        }

        /// <summary>
        /// The flag is tested and set under the lock, so a second call arriving while the first
        /// awaits EditEnded returns without doing anything. The flag is cleared in finally even if
        /// a handler throws.
        /// </summary>
        private async void OnCompleted(object sender, EventArgs e)
        {
            lock (_lockObj)
            {
                if (_onCompleting)
                {
                    return;
                }

                _onCompleting = true;
            }

            try
            {
                // Local Completed subscribers run first; the form-level EditEnded event follows
                // only when both members and a form are present.
                Completed?.Invoke(this, EventArgs.Empty);

                if (MiriTroObjectMembers != null && MiriTroForm != null)
                {
                    // EditEnded runs through Helpers.InvokeUIAction with delayed progress display
                    // and is awaited, so the completion flag stays set until it finishes.
                    await Helpers.InvokeUIAction(
                        MiriTroForm,
                        async () => { await MiriTroObjectMembers.InvokeEvent(this, EventTypes.EditEnded); },
                        ProgressTypes.Delayed,
                        true,
                        false
                    );
                }
            }
            finally
            {
                _onCompleting = false;
            }
        }

        protected virtual void SetMiriTroObjectMembers(MiriTroObjectMembers value)
        {
            // Stores the members and resets text, visibility, colour, enabled state and
            // placeholder display to defaults; an override that skips this base call also skips
            // these resets.
            _miriTroObjectMembers = value;

            Text = "";
            IsVisible = true;
            TextColor = Color.Black;
            IsEnabled = Helpers.DefaultEnabledValue;
            DisplayPlaceholder = false;
        }

        private void OnTextChanged()
        {
            // Example: if a subclass rejects a change from "12" to "12a", currentText is "12",
            // Text is set back and the method returns. That assignment re-enters here, and if "12"
            // is accepted nothing differs from _prevText.
            var currentText = OnPreprocessText() ? Text : _prevText;
            if (this.IsPermissionMasked())
            {
                // Masked objects always show the fixed asterisk string, whatever was typed.
                currentText = "*********";
            }

            // Setting Text re-enters this method through the inner control's PropertyChanged, so
            // returning keeps the steps below from running twice.
            if (Text != currentText)
            {
                Text = currentText;

                return;
            }

            // Only a real change from the last accepted text marks the object for saving and
            // raises TextChanged.
            if (_prevText != Text)
            {
                SaveStatus.MarkToSave();

                // Raise event
                TextChanged?.Invoke(this, EventArgs.Empty);

                _prevText = Text;
            }
        }

        /// <summary>
        /// Hook for subclasses to validate the current Text; returning false reverts the input to
        /// the previous text.
        /// </summary>
        protected virtual bool OnPreprocessText()
        {
            return true;
        }

        string IMiriTroObject.PreProcessPropertyValue(ObjectPropertyTypes objectPropertyType, string value)
        {
            return OnPreProcessPropertyValue(objectPropertyType, value);
        }

        void IMiriTroObject.OnPropertyChanged(ObjectPropertyTypes objectPropertyType)
        {
        }

        protected virtual string OnPreProcessPropertyValue(ObjectPropertyTypes objectPropertyType, string value)
        {
            return value;
        }

        /// <summary>
        /// Gives the inner control either _placeHolder or an empty string, depending on
        /// ShouldDisplayPlaceholder.
        /// </summary>
        private void UpdatePlaceHolder()
        {
            _input.Placeholder = ShouldDisplayPlaceholder() ? _placeHolder : string.Empty;
        }

        private bool ShouldDisplayPlaceholder()
        {
            // Turning DisplayPlaceholder off hides the placeholder only when the server supports
            // the placeholder feature; otherwise the flag has no effect.
            if (ServerFeaturesManager.DISPLAY_PLACEHOLDERS.Supports() && !_displayPlaceholder)
            {
                return false;
            }

            if (_input == null)
            {
                return false;
            }

            // A read-only or disabled input never shows a placeholder.
            if (_input.IsReadOnly)
            {
                return false;
            }

            if (!_input.IsEnabled)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies the wrapper's IsEnabled and BackgroundColor onto the inner control.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Ignores notifications raised before _input is assigned in the constructor.
            if (_input == null)
            {
                return;
            }

            if (propertyName == "IsEnabled")
            {
                // IsEnabled is copied before the placeholder is recomputed, because
                // ShouldDisplayPlaceholder reads it from the inner control.
                _input.IsEnabled = IsEnabled;
                UpdatePlaceHolder();
                UpdateAccessibility();
                return;
            }

            if (propertyName == "BackgroundColor")
            {
                _input.BackgroundColor = BackgroundColor;
            }
        }

        public void Dispose()
        {
            // Teardown continues only when _disposer.Dispose returns true.
            if (!_disposer.Dispose(this))
            {
                return;
            }

            // OnDisposed runs before the inner control and members are released, so overrides can
            // still reach them.
            OnDisposed();

            _miriTroPanel = null;

            Helpers.Release(ref _miriTroObjectMembers);
            Helpers.Release(ref _saveStatus);
            Helpers.Release(ref _input);
        }

        protected virtual void OnDisposed()
        {
        }

        bool IMiriTroObject.IsEnabled => IsEnabled;
    }
}

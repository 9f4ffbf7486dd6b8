/*
 * Wraps an Entry control with optional numeric editing, password mode and focus tracking. Numeric
 * mode can be turned on directly or by an EditMask of "decimal" or "integer". It builds a regular
 * expression from DecimalPlaces and the current culture's decimal separator, and OnPreprocessText
 * then rejects non-blank text that fails it. In numeric mode, text assigned through Text is parsed
 * by NumericValue and either rewritten in the DecimalPlaces format or cleared. Focus events keep a
 * static FocusedEntry, and the handlers attached in the constructor are detached in OnDisposed.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using MiriTro.Managers;
using MiriTro.Interfaces;
using MiriTro.Enumerations;
using MiriTro.Utilities;

namespace MiriTro.UI.Objects
{
    public class MiriTroEntry : MiriTroInputView<Entry>
    {
        #region MiriTro Members

        #region Fields

        /// <summary>
        /// Validation pattern for numeric mode. It is null whenever numeric mode is off, which
        /// makes OnPreprocessText skip the check.
        /// </summary>
        private Regex _regex;
        private bool _isNumeric = false;
        private int _decimalPlaces = 0;

        #endregion

        #region Properties

        public static MiriTroEntry FocusedEntry { get; private set; }
        public bool SelectAllOnFocus { get; set; } = false;
        public bool Masked { get; set; } = false;

        /// <summary>
        /// Forwards to the wrapped Input; it reads false and ignores writes while Input is null.
        /// </summary>
        public bool IsPassword
        {
            get { return Input?.IsPassword ?? false; }
            set
            {
                if (Input == null) { return; }
                Input.IsPassword = value;
            }
        }

        /// <summary>
        /// Enabling forces password mode off, selects the numeric keyboard and builds the pattern.
        /// Disabling only drops the pattern and leaves the keyboard as it was.
        /// </summary>
        public bool IsNumeric
        {
            get { return _isNumeric; }
            set 
            {
                _isNumeric = value;

                if (_isNumeric)
                {
                    IsPassword = false;
                    Keyboard = Keyboard.Numeric;
                    UpdateRegex();
                }
                else
                {
                    _regex = null;
                }
            }
        }

        /// <summary>
        /// In numeric mode the value is parsed with the current culture and routed through
        /// NumericValue, so unparsable input such as "abc" clears the text instead of being stored.
        /// </summary>
        public override string Text
        {
            get { return base.Text; }
            set 
            {
                if (IsNumeric)
                {
                    var ret = decimal.TryParse(value, out decimal dec);
                    NumericValue = ret ? dec : null;
                }
                else
                {
                    base.Text = value; 
                }
            }
        }

        public decimal? NumericValue
        {
            get 
            {
                if (!IsNumeric)
                {
                    return null;
                }

                // A text with no digit, such as "-" or "+" typed alone, yields null without a
                // parse attempt.
                var matches = Regex.Matches(Text, @"\d");
                if (matches.Count == 0)
                {
                    return null;
                }

                var ret = decimal.TryParse(Text, out decimal dec);
                return ret ? dec : null;
            }
            set
            {
                if (value.HasValue)
                {
                    // Builds "0." followed by one '#' per decimal place, so trailing zeros are
                    // dropped: with DecimalPlaces 2, 3.456 becomes "3.46" and 5 becomes "5".
                    var format = "0." + new string('#', DecimalPlaces);
                    base.Text = value.Value.ToString(format);
                }
                else
                {
                    base.Text = "";
                }
            }
        }

        /// <summary>
        /// The pattern is rebuilt only while numeric mode is on, but the new count also changes how
        /// NumericValue formats later assignments.
        /// </summary>
        public int DecimalPlaces
        {
            get { return _decimalPlaces; }
            set 
            {
                _decimalPlaces = value;
                UpdateRegex();
            }
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public bool ShowDropDownArrow
        {
            get { return (bool)GetValue(ShowDropDownArrowProperty); }
            set
            {
                SetValue(ShowDropDownArrowProperty, value);
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Both Focused and Unfocused go to OnFocused, which tells them apart by
        /// FocusEventArgs.IsFocused.
        /// </summary>
        public MiriTroEntry(IMiriTroPanel miriTroPanel = null, bool updateAccessibility = true)
            : base(miriTroPanel, updateAccessibility)
        {
            Input.Completed += OnCompleted;
            Input.Focused += OnFocused;
            Input.Unfocused += OnFocused;
        }

        void OnCompleted(object sender, EventArgs e)
        {
            ((IMiriTroTextBox)this).RaiseCompleted();
        }

        private void OnFocused(object sender, FocusEventArgs e)
        {
            if (e.IsFocused)
            {
                FocusedEntry = this;

                if (SelectAllOnFocus)
                {
                    SelectAll();
                }
            }
            else
            {
                // Clears only when this entry is still the recorded one, so an Unfocused arriving
                // after another entry's Focused does not erase the newer entry.
                if (FocusedEntry == this)
                {
                    FocusedEntry = null;
                }
            }
        }

        public void SelectAll()
        {
            // Runs on the main thread. The yield lets the cursor move to 0 be processed before the
            // selection is extended over the whole text, or over zero characters when Text is
            // null.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (Input == null) { return; }
                Input.CursorPosition = 0;
                await Task.Yield();
                Input.SelectionLength = Text?.Length ?? 0;                    
            });
        }

        #region Inherited Members

        /// <summary>
        /// Selects the whole text after focusing, whether or not SelectAllOnFocus is set.
        /// </summary>
        public override void SetFocus()
        {
            base.SetFocus();
            SelectAll();
        }

        public override void SetUIProperty(ObjectPropertyTypes objectPropertyType, object value)
        {
            base.SetUIProperty(objectPropertyType, value);

            switch (objectPropertyType)
            {
                case ObjectPropertyTypes.EditMask:
                    {
                        // Lowercasing makes the match case-insensitive. Masks other than "decimal"
                        // and "integer" change nothing, so they never switch numeric mode off.
                        var mask = (value ?? "").ToString().ToLower();
                        switch (mask)
                        {
                            case "decimal":
                                {
                                    IsNumeric = true;
                                    DecimalPlaces = 10;
                                    UpdateRegex();
                                }
                                break;
                            case "integer":
                                {
                                    IsNumeric = true;
                                    DecimalPlaces = 0;
                                    UpdateRegex();
                                }
                                break;
                        }
                    }
                    break;
                case ObjectPropertyTypes.BackgroundColor:
                    BackgroundColor = (Color)value;
                    break;
                case ObjectPropertyTypes.KeyboardTypes:
                    {
                        // Password mode is turned on only for the "password" keyboard type and
                        // only outside numeric mode; other values leave IsPassword unchanged.
                        if (!IsNumeric && "password".Equals(value as string ?? "", StringComparison.CurrentCultureIgnoreCase))
                        {
                            IsPassword = true;
                        }
                    }
                    break;
                case ObjectPropertyTypes.Image:
                    ImageSource = (ImageSource)value;
                    break;
            }
        }

        protected override void SetMiriTroObjectMembers(MiriTroObjectMembers value)
        {
            base.SetMiriTroObjectMembers(value);
            // Resets password mode after the base applies new members, so it is on only when a
            // later KeyboardTypes "password" sets it.
            IsPassword = false;
        }

        protected override bool OnPreprocessText()
        {
            if (_regex != null)
            {
                // Blank or whitespace text always passes, so an emptied field is accepted. A
                // mismatch returns false without reaching the base check.
                if (!string.IsNullOrWhiteSpace(Text) && !_regex.IsMatch(Text))
                {
                    return false;
                }
            }

            return base.OnPreprocessText();
        }

        protected override void OnDisposed()
        {
            if (Input != null)
            {
                Input.Completed -= OnCompleted;
                Input.Focused -= OnFocused;
                Input.Unfocused -= OnFocused;
            }
            base.OnDisposed();
        }

        #endregion Inherited Members

        #endregion Methods

        #endregion MiriTro Members

        #region Helper methods

        private void UpdateRegex()
        {
            if (_isNumeric)
            {
                if (_decimalPlaces > 0)
                {
                    var s = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                    // The separator is escaped inside the pattern and the place count limits
                    // fractional digits: with "." and 2 places, "-12.34", "+", "." and "" match,
                    // while "12.345" and "1,5" do not.
                    _regex = new Regex(string.Format(@"^(\-|\+)?\d*(?:\{0}\d{{0,{1}}})?$", s, _decimalPlaces), RegexOptions.Singleline);
                }
                else
                {
                    // Allows only an optional sign followed by digits, so "-42" matches and "4.2"
                    // does not.
                    _regex = new Regex(@"^(\-|\+)?\d*$", RegexOptions.Singleline);
                }
            }
            else
            {
                _regex = null;
            }
        }

        #endregion Helper methods

        #region Bindable Properties

        public static readonly BindableProperty ShowDropDownArrowProperty = BindableProperty.Create(
            propertyName: nameof(ShowDropDownArrow),
            returnType: typeof(bool),
            declaringType: typeof(MiriTroEntry),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(
            propertyName: nameof(ImageSource),
            returnType: typeof(ImageSource),
            declaringType: typeof(MiriTroEntry),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay);

        #endregion Bindable Properties
    }
}

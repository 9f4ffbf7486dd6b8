/*
 * A group box view: a Xamarin.Forms grid holding one bold label that shows the display text. It
 * takes no child objects, sends and receives no data, and reacts only to display text, visibility
 * and enabled properties. Its default height grows with the number of text lines.
 */
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.Utilities;
using Newtonsoft.Json.Linq;

namespace MiriTro.UI.Objects
{
    public class MiriTroGroupBox : Grid, IMiriTroViewObject
    {
        private Label _label;
        private static readonly Random _random = new Random();
        private readonly Disposer _disposer = new Disposer();

        public IMiriTroForm MiriTroForm => MiriTroPanel?.MiriTroForm;

        private IMiriTroPanel _miriTroPanel;
        public IMiriTroPanel MiriTroPanel => _miriTroPanel;

        public IMiriTroObject MiriTroObject => this;

        public IMiriTroObjectSaveStatus SaveStatus => null;

        private MiriTroObjectMembers _miriTroObjectMembers;
        public MiriTroObjectMembers MiriTroObjectMembers { get => _miriTroObjectMembers; set => _miriTroObjectMembers = value; }

        public MiriTroGroupBox(IMiriTroPanel miriTroPanel)
        {
            _miriTroPanel = miriTroPanel;

            // Text colour is read from the current theme once, at creation.
            _label = new Label { FontSize = 16, VerticalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold, TextColor = ThemeManager.Current.GroupTextColor };
            Children.Add(_label);

            // In developer mode with label display on, the box gets a random background at 75%
            // opacity so its bounds can be seen.
            if (SettingsManager.IsDeveloperMode.Value && SettingsManager.DeveloperShowLabels.Value)
            {
                BackgroundColor = Color.FromRgba(_random.NextDouble(), _random.NextDouble(), _random.NextDouble(), 0.75);
            }
        }

        public void AddChildObject(IMiriTroObject childObject) { }

        /// <summary>
        /// Adds 10 to the label height for its font size multiplied by the line count, where a
        /// multiline regex matches each line and Math.Max keeps at least one line. For example,
        /// text A, newline, B gives two matches, so 10 plus twice the line height.
        /// </summary>
        public int? CalcDefaultHeight() => 10 + TextStyle.CalcLabelHeight(_label.FontSize) * Math.Max(1, Regex.Matches(_label.Text ?? "", "^.*?$", RegexOptions.Multiline).Count);

        public void ConsumeData(ConsumeDataContext context, JToken payloadData) { }
        public JObject GeneratePayloadData() => null;
        public void OnPanelCreationFinished() { }

        string IMiriTroObject.PreProcessPropertyValue(ObjectPropertyTypes objectPropertyType, string value) => value;
        void IMiriTroObject.OnPropertyChanged(ObjectPropertyTypes objectPropertyType) { }
        public void SetFocus() { }

        public void SetUIProperty(ObjectPropertyTypes objectPropertyType, object value)
        {
            switch (objectPropertyType)
            {
                case ObjectPropertyTypes.DisplayText:
                    _label.Text = (string)value;
                    break;
                // Invisible is negated into the Xamarin.Forms IsVisible property, while Enabled
                // maps straight onto IsEnabled.
                case ObjectPropertyTypes.Invisible:
                    IsVisible = !(bool)value;
                    break;
                case ObjectPropertyTypes.Enabled:
                    IsEnabled = (bool)value;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Routes the interface's IsEnabled to the view's own IsEnabled, which SetUIProperty sets.
        /// </summary>
        bool IMiriTroObject.IsEnabled => IsEnabled;

        public void Dispose()
        {
            if (_disposer.Dispose(this) == false)
            {
                return;
            }

            _miriTroPanel = null;
            Helpers.Release(ref _label);
            Helpers.Release(ref _miriTroObjectMembers);
        }
    }
}

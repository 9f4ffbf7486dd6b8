/*
 * A read-only entry showing the chosen item of a list of ID and text pairs. A tap either opens a
 * searchable popup of the loaded items or, in click mode, runs the object's Click event and takes
 * an item ID from its result. Server payloads arrive through ConsumeData, which replaces the list
 * and picks a selection by a fixed priority. GeneratePayloadData sends the selected ID back. Every
 * selection goes through SetSelectedIndex, which marks the value to save, moves the Selected flag
 * and sets the shown text. Assigning MiriTroObjectMembers runs Init, and events and click mode
 * depend on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.Managers.Web;
using MiriTro.ServerModels;
using MiriTro.UI.Popups;
using MiriTro.Utilities;
using Xamarin.Forms;
using Grid = Xamarin.Forms.Grid;
using Color = Xamarin.Forms.Color;
using View = Xamarin.Forms.View;

namespace MiriTro.UI.Objects
{
    public class MiriTroPicker : MiriTroGesturesContentView, IMiriTroViewObject, IMiriTroObjectSelectableItemID
    {
        /// <summary>
        /// Set only through Init; null before that, which event raising and GetSelectedItemID check
        /// for.
        /// </summary>
        private MiriTroObjectMembers _miriTroObjectMembers;
        private List<PickerItem> _items = new List<PickerItem>();
        private MiriTroEntry _textBox;
        /// <summary>
        /// -1 means no selection. SetSelectedIndex keeps it in step with _selectedItem, but
        /// SetSelectedID can set _selectedItem to an ID-only item while this index stays as it was.
        /// </summary>
        private int _selectedIndex = -1;
        private PickerItem _selectedItem;
        /// <summary>
        /// Resolved default; ConsumeData compares it as text with each item ID.
        /// </summary>
        private string _defaultValue;
        /// <summary>
        /// The item the user last chose by popup or click; ConsumeData prefers it over every other
        /// candidate and clears it once it reappears in a payload.
        /// </summary>
        private PickerItem _manuallySelectedItem;
        private Grid _content;
        private string _placeholder;
        /// <summary>
        /// Set by Init when the server supports picker click events and the object defines a Click
        /// event; taps then run that event instead of the popup.
        /// </summary>
        private bool _isClickPicker;
        private MiriTroButton _lookupButton;
        private IMiriTroPanel _miriTroPanel;
        private MiriTroObjectSaveStatus _saveStatus;
        
        public IMiriTroForm MiriTroForm => MiriTroPanel?.MiriTroForm;
        public IMiriTroPanel MiriTroPanel => _miriTroPanel;
        public IMiriTroObject MiriTroObject => this;
        
        public MiriTroObjectMembers MiriTroObjectMembers
        {
            get => _miriTroObjectMembers;
            // Assigning members reinitializes the whole control rather than only storing the
            // value.
            set => Init(value);
        }

        public bool ShowSearchBox { get; set; }
        public string Placeholder
        {
            get => _placeholder;
            set
            {
                _placeholder = value;
      
                UpdateAccessibility();
                UpdatePlaceHolder();
            }
        }
        
        public string Text => _textBox.Text;
        public string Title { get; set; }
        public Color TextColor
        {
        get => _textBox.TextColor;
            set => _textBox.TextColor = value;
        }
        public IMiriTroObjectSaveStatus SaveStatus => _saveStatus;

        public int SelectedIndex
        {
            get => _selectedIndex;
            set => SetSelectedIndex(value);
        }
        public DataID SelectedItemID => GetSelectedItemID();
        
        public MiriTroPicker(IMiriTroPanel miriTroPanel = null)
        {
            // Column 0 takes the remaining width for the entry; the Auto column 1 holds the lookup
            // button Init adds in click mode.
            _content = new Grid();
            _content.ColumnDefinitions.Add(new ColumnDefinition());
            _content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Content = _content;
            _saveStatus = new MiriTroObjectSaveStatus(this);
            _miriTroPanel = miriTroPanel;

            _content.ColumnSpacing = 0;
            ShowSearchBox = true;

            // The entry is read only; taps are handled by this view through the handler
            // OnPropertyChanged attaches.
            _content.Children.Add(_textBox = new MiriTroEntry(null, false) { IsReadOnly = true, ShowDropDownArrow = true }, 0, 0);
            
            UpdateAccessibility();
        }

        private void OnSinglePressed(object sender)
        {
            // Ignored while disabled; the handler is also detached then, so this is a second
            // guard.
            if (!IsEnabled)
            {
                return;
            }

            Helpers.SafeBeginInvokeOnMainThread(async () =>
            {
                // Runs the picker on the main thread under the form's delayed progress indicator.
                await Helpers.InvokeUIAction(MiriTroForm, ShowPickerAsync, ProgressTypes.Delayed);
            });
        }

        private async Task ShowPickerAsync()
        {
            PickerItem item;
            if (_isClickPicker)
            {
                item = await InvokeClickAsync();
            }
            else
            {
                item = await ShowPickerPopupAsync();
            }

            // Null means cancelled or no ID came back: the selection stays and no events are
            // raised.
            if (item == null)
            {
                return;
            }

            // The lookup is by reference; an item fetched from the server has been appended to
            // _items first, so it is found.
            SelectedIndex = _items.IndexOf(item);
            // Remembered so the next ConsumeData keeps the user's choice over defaults.
            _manuallySelectedItem = _selectedItem;

            // Events need both members and a form; SelectedIndexChanged is raised before
            // ValueChanged.
            if (_miriTroObjectMembers != null && MiriTroForm != null)
            {
                await _miriTroObjectMembers.InvokeEvent(this, EventTypes.SelectedIndexChanged);
                await _miriTroObjectMembers.InvokeEvent(this, EventTypes.ValueChanged);
            }
        }

        private async Task<PickerItem> InvokeClickAsync()
        {
            // The async void local function cannot be awaited, so its outcome is passed through
            // this source; an exception from the Click event then reaches the awaiting caller.
            var tcsItemID = new TaskCompletionSource<int?>();
            async void InvokeClickInner()
            {
                try
                {
                    using var context = new EventContext(MiriTroPanel);
                    await MiriTroObjectMembers.InvokeEvent(MiriTroPanel, context, EventTypes.Click);
                    // The result is parsed from its text form: a result of "42" gives item 42,
                    // while a missing result, null or "abc" gives no value, and the method returns
                    // null.
                    if (context.Result.TryGet(out var clickResult) &&
                        clickResult != null && int.TryParse(clickResult.ToString(), out var clickedItemID))
                    {
                        tcsItemID.SetResult(clickedItemID);
                    }
                    else
                    {
                        tcsItemID.SetResult(default);
                    }
                }
                catch (Exception ex)
                {
                    tcsItemID.SetException(ex);
                }
            }
            InvokeClickInner();
            var itemID = await tcsItemID.Task;
            if (!itemID.HasValue)
            {
                return null;
            }

            // Known items are taken from the local list; only a miss costs a server request.
            var result = GetPickerItem(itemID.Value);
            result ??= await GetPickerItemFromServerAsync(itemID.Value);
            
            return result;
        }

        private async Task<PickerItem> GetPickerItemFromServerAsync(int itemID)
        {
            using var context = new EventContext(this);
            // The requested ID reaches the server as the panel variable PickerItemID.
            context.SetVariable("PickerItemID", itemID.ToString());
            var payloadResult = await WebFormServicesManager.Instance.GetObjectPayload(MiriTroObjectMembers.ObjectId, MiriTroForm.MiriTroFormMembers.ItemID.ToStringWithTableName(), null, MiriTroForm.GetPanelVariables(context));
            if (string.IsNullOrWhiteSpace(payloadResult))
            {
                return null;
            }
            // Takes the first data row of the first object in the response; its layout is the same
            // as in ConsumeData.
            var payloadData = JObject.Parse(payloadResult)["ObjectsPayloadData"][0]["Data"][0] as JArray;
            var pickerItem = ParsePayloadItem(context, payloadData);
            if (pickerItem == null)
                return null;
            // Appended so ShowPickerAsync's IndexOf finds it and later taps need no request.
            _items.Add(pickerItem);

            return pickerItem;
        }

        private Task<PickerItem> ShowPickerPopupAsync()
        {
            return new ItemPickerPopup(Title, Placeholder, _items, ShowSearchBox).ShowAsync();
        }

        private DataID GetSelectedItemID()
        {
            // Null until something is selected and members are set; the table comes from the
            // members.
            if (_selectedItem != null && _miriTroObjectMembers != null)
            {
                return new DataID { Table = _miriTroObjectMembers.TableName, ID = _selectedItem.ID };
            }

            return null;
        }

        /// <summary>
        /// Sets the selected index by item ID. When the ID does not exist in _items, keeps a selected item holding only that ID.
        /// </summary>
        public void SetSelectedID(int id)
        {
            // On a miss, the index, text and save state stay unchanged; ConsumeData later selects
            // this ID through selectedByID when it arrives.
            var index = GetPickerItemIndex(id);
            if (index == -1)
            {
                _selectedItem = new PickerItem { ID = id };
                return;
            }

            SelectedIndex = index;
        }

        public bool ContainsID(int id)
        {
            return GetPickerItemIndex(id) != -1;
        }

        private PickerItem GetPickerItem(int id)
        {
            var index =  GetPickerItemIndex(id);
            return index == -1 ? null : _items[index];
        }

        private int GetPickerItemIndex(int id)
        {
            // Linear scan; when IDs repeat, the first match wins.
            for (var i = 0; i < _items.Count; i++)
            {
                if (_items[i].ID == id)
                {
                    return i;
                }
            }

            return -1;
        }

        public void InsertItem(int id, string data)
        {
            // Appends without a duplicate check and leaves the selection alone.
            _items.Add(new PickerItem { DisplayText = data, ID = id });
        }

        private void Init(MiriTroObjectMembers value)
        {
            _miriTroObjectMembers = value;
            // Resets text, visibility, color and enabled state so a reused control starts from
            // defaults.
            Title = "";
            SetText("");
            IsVisible = true;
            TextColor = Color.Black;
            IsEnabled = Helpers.DefaultEnabledValue;
            // The tap handling follows the first state too, which raises no change when it is the
            // value IsEnabled already has.
            OnPropertyChanged(nameof(IsEnabled));
            _textBox.Masked = this.IsPermissionMasked();
            _isClickPicker = false;
            _textBox.ShowDropDownArrow = true;
            // Click mode needs both the server feature and a Click event; otherwise the popup with
            // the drop-down arrow is used.
            if (ServerFeaturesManager.PICKER_CLICK_EVENT.Supports())
            {
                if (_miriTroObjectMembers?.ContainsEvent(EventTypes.Click) == true)
                {
                    _isClickPicker = true;
                    _textBox.ShowDropDownArrow = false;
                }
            }

            if (_isClickPicker)
            {
                // Created once and reused; later Init calls only toggle its visibility.
                if (_lookupButton == null)
                {
                    _lookupButton = new MiriTroButton() { WidthRequest = 40, Margin = new Thickness(6, 0, 0, 0), ImageSource = Converters.GetFileImageSourceFromString("MagnifyGlass.png"), IsEnabled = this.IsEnabled };
                    Grid.SetColumn(_lookupButton, 1);
                    _content.Children.Add(_lookupButton);
                }

                _lookupButton.IsVisible = true;
            }
            else
            {
                if (_lookupButton != null)
                {
                    _lookupButton.IsVisible = false;
                }
            }
        }
        private void SetText(string text)
        {
            _textBox.Text = text;

            UpdateAccessibility();
        }
        public void SetUIProperty(ObjectPropertyTypes objectPropertyType, object value)
        {
            // Values are cast directly, so a value of the wrong type throws InvalidCastException;
            // unlisted property types are ignored.
            switch (objectPropertyType)
            {
                case ObjectPropertyTypes.DisplayText:
                    Title = (string)value;
                    break;
                case ObjectPropertyTypes.Invisible:
                    IsVisible = !(bool)value;
                    break;
                case ObjectPropertyTypes.ForegroundColor:
                {
                    TextColor = (Color)value;
                    break;
                }
                case ObjectPropertyTypes.Enabled:
                    IsEnabled = (bool)value;
                    UpdateAccessibility();
                    break;
                case ObjectPropertyTypes.DefaultValue:
                    using (var context = new EventContext(this))
                    {
                        // Placeholders are resolved now, and the result only takes effect at the
                        // next ConsumeData.
                        _defaultValue = PlaceholderManager.Resolve(this, context, (string)value, true).ToString();
                        SaveStatus.MarkToSave();
                    }
                    break;
                case ObjectPropertyTypes.Image:
                    _textBox.ImageSource = (ImageSource)value;
                    break;
                case ObjectPropertyTypes.ToolTipText:
                    Placeholder = (string)value;
                    break;
            }
        }

        private PickerItem ParsePayloadItem(Context context, JArray item)
        {
            if (item != null && context != null)
            {
                // Row layout: element 0 is the integer ID and element 1 the display text, with
                // placeholders resolved.
                return new PickerItem { DisplayText = context.ResolvePlaceholders(item[1].Value<string>(), true), ID = item[0].Value<int>()};
            }

            return null;
        }

        public void ConsumeData(ConsumeDataContext context, JToken payloadData)
        {
            // Each candidate is overwritten on every later match, so for each kind the last
            // matching row wins.
            var items = new List<PickerItem>();
            int? indexOf = null;
            int? defaultIndex= null;
            int? selectedByID = null;
            int? itemIDZero = null;
            int? indexOfMostRestrictive = null;
            var previouslySelectedItem = _manuallySelectedItem;

            foreach (JArray item in payloadData.Cast<JArray>())
            {
                var pickerItem = ParsePayloadItem(context, item);
                // Element 2 is required; any value above zero marks the row as most restrictive.
                var isMostRestrictive = item[2].Value<int>() > 0;

                items.Add(pickerItem);

                if (previouslySelectedItem != null && previouslySelectedItem.ID == pickerItem.ID)
                {
                    indexOf = items.Count - 1;
                }

                var itemId = pickerItem.ID;
                // A null default becomes "", which no ID's text equals, so it matches nothing.
                if (itemId.ToString().Equals(_defaultValue ?? "", StringComparison.CurrentCultureIgnoreCase))
                {
                    defaultIndex = items.Count - 1;
                }

                if (_selectedItem != null)
                {
                    if (_selectedItem.ID == pickerItem.ID)
                    {
                        selectedByID = items.Count - 1;
                    }
                }

                if (pickerItem.ID == 0)
                {
                    itemIDZero = items.Count -1;
                }

                if (isMostRestrictive)
                {
                    indexOfMostRestrictive = items.Count - 1;
                }
            }
            // Replaces the list outright, so items added by InsertItem or fetched from the server
            // are dropped.
            _items = items;
            
            // Priority example with rows (0,"None",0), (5,"A",1), (7,"B",0), default "7" and no
            // manual choice: the flagged row wins at index 1; without the flag the default gives
            // index 2. With neither, ID 0 is used, then the first row; an empty payload gives -1.
            SelectedIndex = indexOf ?? 
                         indexOfMostRestrictive ??
                         defaultIndex ?? 
                         selectedByID ?? 
                         itemIDZero ?? 
                         (_items.Count > 0 ? 0 : -1);
            
            // With nothing selected, the default string itself is shown as text.
            if (SelectedIndex == -1 && !string.IsNullOrWhiteSpace(_defaultValue))
            {
                SetText(_defaultValue);
            }
            // A manual choice absent from this payload is kept for the next one.
            if (indexOf != null)
            {
                _manuallySelectedItem = null;
            }
            // Must follow the SelectedIndex assignment, which marked the value to save, so a
            // selection made from server data does not count as a change.
            SaveStatus.ClearMarkToSave();
        }

        private void SetSelectedIndex(int value)
        {
            // Marks to save even when the index is unchanged.
            SaveStatus.MarkToSave();
            _selectedIndex = value;

            if (_selectedItem != null)
            {
                _selectedItem.Selected = false;
            }

            if (value == -1)
            {
                _selectedItem = null;
            }
            else
            {
                // Any value other than -1 must be a valid index; the list indexer throws
                // otherwise.
                _selectedItem = _items[value];
            }

            if (_selectedItem != null)
            {
                _selectedItem.Selected = true;
            }

            SetText(_selectedItem == null ? "" : _selectedItem.DisplayText);
        }

        public JObject GeneratePayloadData()
        {
            return JObject.FromObject(new
            {
                PropertyID = _miriTroObjectMembers.ObjectId,
                PropertyValue = _selectedItem == null ? "-1" : _selectedItem.ID.ToString(),
                ObjectType = MiriTroObjectMembers.ObjectTypeId
            });
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(IsEnabled))
            {
                // A permission read-only state forces the control off; setting IsEnabled re-enters
                // this handler with false, which does the remaining work, so the return avoids
                // doing it twice.
                if (IsEnabled && this.IsPermissionReadOnly())
                {
                    IsEnabled = false;
                    return;
                }
                // The tap handler is attached only while enabled.
                this.SetSinglePressed(IsEnabled ? OnSinglePressed : null);

                _textBox.IsEnabled = IsEnabled;
                if (_lookupButton != null)
                {
                    _lookupButton.IsEnabled = IsEnabled;
                }
                UpdatePlaceHolder();
            }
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

        private void UpdateAccessibility()
        {
            // Enabled reports a read-only edit, disabled reports Unknown; the name is the shown
            // text and the hint the placeholder, and the null checks make this a no-op when
            // accessibility is unavailable.
            AccessibilityManager.Accessibility(this)
                ?.Set()
                ?.ControlType(IsEnabled ? AccessibleControlTypes.ReadOnlyEdit : AccessibleControlTypes.Unknown)
                ?.Name(Text)
                ?.Hint(_placeholder);
        }

        protected override void OnDisposed()
        {
            // The panel is only unreferenced, not released, since the picker did not create it.
            _miriTroPanel = null;
            Helpers.Release(ref _miriTroObjectMembers);
            Helpers.Release(ref _textBox);
            Helpers.Release(ref _items);
            Helpers.Release(ref _selectedItem);
            Helpers.Release(ref _defaultValue);
            Helpers.Release(ref _manuallySelectedItem);
            Helpers.Release(ref _content);
            Helpers.Release(ref _placeholder);
            Helpers.Release(ref _lookupButton);
            Helpers.Release(ref _saveStatus);
            base.OnDisposed();
        }

        private void UpdatePlaceHolder()
        {
            // The hint is hidden while disabled.
            if (IsEnabled)
            {
                _textBox.Placeholder = _placeholder;
            }
            else
            {
                _textBox.Placeholder = string.Empty;
            }
        }

        bool IMiriTroObject.IsEnabled => IsEnabled;
    }
}

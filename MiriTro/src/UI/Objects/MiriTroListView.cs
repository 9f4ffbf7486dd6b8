/*
 * Turns server payload JSON into a flat list of rows, each with one or two text lines, an optional
 * image and an optional select button, and serializes the rows back into JSON. ParsePayloadResult
 * finds the known columns by name and builds a MainRowData for each row array, and the collection
 * base shows each one in a MainRowView created by CreateRowView. Each MainRowView keeps a
 * reference to this list, which gives it the shared context menu items, the tooltip used as its
 * accessibility name, the select-button image and the button's press handler. Child objects that
 * are context menu items are collected here and released when the list is disposed.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

using Xamarin.Forms;
using Newtonsoft.Json.Linq;

using MiriTro.ServerModels;
using MiriTro.Utilities;

namespace MiriTro.UI.Objects
{
    public class MiriTroListView : MiriTroCollectionView<MiriTroListView.MainRowData>, IMiriTroListView
    {
        /// <summary>
        /// Filled only by AddChildObject and shared by every MainRowView through its
        /// ContextMenuItems override, so each row offers the same menu; released in OnDisposed.
        /// </summary>
        private MiriTroContextMenuItemCollection _contextMenuItems = new MiriTroContextMenuItemCollection();

        /// <summary>
        /// Set only through SetUIProperty; every row view returns it as its accessibility name.
        /// </summary>
        public string ToolTipText { get; private set; }

        public string DisplayText { get; private set; }

        protected override bool IsGrouped { get { return false; } }

        public MiriTroListView(MiriTro.Interfaces.IMiriTroPanel miriTroPanel) : base(miriTroPanel)
        {
        }

        /// <summary>
        /// Passing this list lets the row reach the context menu, tooltip, select image and select
        /// handler of its owner.
        /// </summary>
        protected override RowView CreateRowView()
        {
            return new MainRowView(this);
        }

        /// <summary>
        /// Column positions are found once from the header array and then used to index every row
        /// array. For columns ["ID","Data","Image"], idIndex is 0, text1Index is 1, imageIndex is 2
        /// and every other index is -1, so only text and a base64 image are read.
        /// </summary>
        protected override PayloadResult ParsePayloadResult(Utilities.Context context, JToken payloadData)
        {
            // A missing count or offset falls back to 0.
            int totalRowCount = payloadData["TotalRowCount"]?.Value<int>() ?? 0;
            int gridOffset = payloadData["GridOffset"]?.Value<int>() ?? 0;
            PayloadResult result = new PayloadResult(totalRowCount, gridOffset);

            string[] columns = (payloadData["Columns"] as JArray).Select(c => c.Value<string>()).ToArray();

            // Names match with culture-aware, case-insensitive comparison, and FindIndex gives -1
            // when a column is absent; "Data" is the column that holds the row text.
            int idIndex = Array.FindIndex(columns, (c) => c.Equals("ID", StringComparison.CurrentCultureIgnoreCase));
            int text1Index = Array.FindIndex(columns, (c) => c.Equals("Data", StringComparison.CurrentCultureIgnoreCase));

            int imageNameIndex = Array.FindIndex(columns, (c) => c.Equals("ImageName", StringComparison.CurrentCultureIgnoreCase));
            int imageIndex = Array.FindIndex(columns, (c) => c.Equals("Image", StringComparison.CurrentCultureIgnoreCase));
            int thumbnailID_Index = Array.FindIndex(columns, (c) => c.Equals("ThumbnailID", StringComparison.CurrentCultureIgnoreCase));
            int thumbnailFileName_Index = Array.FindIndex(columns, (c) => c.Equals("ThumbnailFileName", StringComparison.CurrentCultureIgnoreCase));

            int backColorIndex = Array.FindIndex(columns, (c) => c.Equals("BackColor", StringComparison.CurrentCultureIgnoreCase));
            int forColorIndex = Array.FindIndex(columns, (c) => c.Equals("TextColor", StringComparison.CurrentCultureIgnoreCase));
            int selectedIndex = Array.FindIndex(columns, (c) => c.Equals("Selected", StringComparison.CurrentCultureIgnoreCase));
            int isStrikeThroughIndex = Array.FindIndex(columns, (c) => c.Equals("IsStrikeThrough", StringComparison.CurrentCultureIgnoreCase));
            int isBoldIndex = Array.FindIndex(columns, (c) => c.Equals("IsBold", StringComparison.CurrentCultureIgnoreCase));
            int isUnderlineIndex = Array.FindIndex(columns, (c) => c.Equals("IsUnderline", StringComparison.CurrentCultureIgnoreCase));

            int showSelectButtonIndex = Array.FindIndex(columns, (c) => c.Equals("ShowSelectButton", StringComparison.CurrentCultureIgnoreCase));

            int boundDataIndex = Array.FindIndex(columns, (c) => c.Equals("BoundData", StringComparison.CurrentCultureIgnoreCase));

            // Rows are read only when both ID and Data columns exist; otherwise the result carries
            // the counts and no items.
            if (idIndex != -1 && text1Index != -1)
            {
                foreach (JArray row in payloadData[@"Rows"].Cast<JArray>())
                {
                    MainRowData main = new MainRowData()
                    {
                        ItemID = GetItemID(row[idIndex].ToString()),
                    };

                    string lines = row[text1Index].Value<string>();

                    if (!string.IsNullOrWhiteSpace(lines))
                    {
                        // Placeholders are resolved first, then the text is split at the first
                        // newline into at most two parts: "Ann\nRoom 4\nFloor 2" gives Line1 "Ann"
                        // and Line2 "Room 4\nFloor 2". Blank text leaves both lines at their ""
                        // defaults.
                        string[] lineResult = context.ResolvePlaceholders(lines, true).Split(new[] { '\n' }, 2);

                        main.Line1 = lineResult[0];
                        main.Line2 = lineResult.Length > 1 ? lineResult[1] : "";
                    }

                    // The image comes from the first usable source in this order: ImageName,
                    // base64 Image, ThumbnailID, ThumbnailFileName. The first two skip
                    // whitespace-only values, while the thumbnail checks skip only empty ones.
                    if (imageNameIndex != -1 && !string.IsNullOrWhiteSpace(row[imageNameIndex].ToString()))
                    {
                        main.ImageSource = MiriTroImageSource.ForImage(row[imageNameIndex].ToString());
                    }
                    else if (imageIndex != -1 && !string.IsNullOrWhiteSpace(row[imageIndex].ToString()))
                    {
                        byte[] imageData = Convert.FromBase64String(row[imageIndex].ToString());

                        // The bytes are decoded once, and the factory wraps them in a fresh
                        // MemoryStream each time the source is read.
                        main.ImageSource = ImageSource.FromStream(() => new System.IO.MemoryStream(imageData));
                    }
                    else if (thumbnailID_Index != -1 && !string.IsNullOrEmpty(row[thumbnailID_Index].ToString()))
                    {
                        main.ImageSource = MiriTroImageSource.ForEntity(DataID.Parse(row[thumbnailID_Index].ToString()), true);
                    }
                    else if (thumbnailFileName_Index != -1 && !string.IsNullOrEmpty(row[thumbnailFileName_Index].ToString()))
                    {
                        main.ImageSource = MiriTroImageSource.ForEntity(row[thumbnailFileName_Index].ToString());
                    }

                    if (backColorIndex != -1 && !string.IsNullOrWhiteSpace(row[backColorIndex].ToString()))
                    {
                        // The theme's form background color is passed along with the color name,
                        // and the text color at the next step is handled the same way with the
                        // theme text color.
                        main.Style.BackColor = Converters.GetColorFromName(row[backColorIndex].ToString(), Managers.ThemeManager.Current.FormBackgroundColor);
                    }

                    if (forColorIndex != -1 && !string.IsNullOrWhiteSpace(row[forColorIndex].ToString()))
                    {
                        main.Style.ForeColor = Converters.GetColorFromName(row[forColorIndex].ToString(), Managers.ThemeManager.Current.TextColor);
                    }

                    // Here and for the other flag columns, a value counts as true only when it is
                    // "1" or "true" in any letter case. A selected row is also shown bold.
                    if (selectedIndex != -1 && !string.IsNullOrWhiteSpace(row[selectedIndex].ToString()))
                    {
                        if (row[selectedIndex].ToString() == "1" || row[selectedIndex].ToString().ToLower() == "true")
                        {
                            main.Style.FontAttributes |= FontAttributes.Bold;
                        }
                        main.Selected = row[selectedIndex].ToString() == "1" || row[selectedIndex].ToString().ToLower() == "true";
                    }

                    if (isStrikeThroughIndex != -1 && !string.IsNullOrWhiteSpace(row[isStrikeThroughIndex].ToString()))
                    {
                        main.Style.IsStrikeThrough = row[isStrikeThroughIndex].ToString() == "1" || row[isStrikeThroughIndex].ToString().ToLower() == "true";
                    }

                    // IsBold can only add bold and never clears it, so a selected row stays bold
                    // even when IsBold is "0".
                    if (isBoldIndex != -1 && !string.IsNullOrWhiteSpace(row[isBoldIndex].ToString()))
                    {
                        if (row[isBoldIndex].ToString() == "1" || row[isBoldIndex].ToString().ToLower() == "true")
                        {
                            main.Style.FontAttributes |= FontAttributes.Bold;
                        }
                    }

                    if (isUnderlineIndex != -1 && !string.IsNullOrWhiteSpace(row[isUnderlineIndex].ToString()))
                    {
                        main.Style.IsUnderline = row[isUnderlineIndex].ToString() == "1" || row[isUnderlineIndex].ToString().ToLower() == "true";
                    }

                    if (showSelectButtonIndex != -1 && !string.IsNullOrWhiteSpace(row[showSelectButtonIndex].ToString()))
                    {
                        main.ShowSelectButton = row[showSelectButtonIndex].ToString() == "1" || row[showSelectButtonIndex].ToString().ToLower() == "true";
                    }

                    // The raw token is kept whenever the column exists, including empty or null
                    // tokens.
                    if (boundDataIndex != -1)
                    {
                        main.BoundData = row[boundDataIndex];
                    }

                    result.Items.Add(main);
                }
            }

            return result;
        }

        /// <summary>
        /// Gives null when there is no data. Otherwise it writes one object per row holding ID,
        /// Line1, Line2 and, when set, BoundData, and adds this object's own ID and type ID.
        /// Styles, images and flags are not written back.
        /// </summary>
        public override JObject GeneratePayloadData()
        {
            if (Data == null)
            {
                return default;
            }

            JObject payloadData = new JObject();

            JArray arrayRows = new JArray();

            foreach (var item in Data)
            {
                JObject jrow = new JObject();

                // A row without an item ID is sent with an empty-string ID.
                if (item.ItemID == null)
                {
                    jrow.Add("ID", "");
                }
                else
                {
                    jrow.Add("ID", item.ItemID.ToStringWithTableName());
                }

                jrow.Add("Line1", item.Line1);
                jrow.Add("Line2", item.Line2);

                // A JToken is passed through unchanged, any other value is converted to a string,
                // and a null value leaves the key out.
                if (item.BoundData != null)
                {
                    if (item.BoundData is JToken)
                    {
                        jrow.Add("BoundData", item.BoundData as JToken);
                    }
                    else
                    {
                        jrow.Add("BoundData", Utilities.Helpers.ChangeType<string>(item.BoundData));
                    }
                }

                arrayRows.Add(jrow);
            }

            payloadData["Data"] = arrayRows;
            payloadData["ID"] = MiriTroObjectMembers.ObjectId;
            payloadData["ObjectTypeId"] = MiriTroObjectMembers.ObjectTypeId;

            return payloadData;
        }

        /// <summary>
        /// Wired to every row's select button; the row is taken from the button's current binding
        /// context, and the click is raised only if that row still asks for the button.
        /// </summary>
        private void SelectButton_SinglePressed(object sender)
        {
            MainRowData data = (sender as View).BindingContext as MainRowData;

            if (data != null && data.ShowSelectButton)
            {
                RaiseClickEvent(data);
            }
        }

        /// <summary>
        /// When a row has a select button, only the button raises its click, so tapping elsewhere
        /// on the row does nothing.
        /// </summary>
        protected override bool ShouldRaiseClickEventOnItemTapped(MainRowData rowData)
        {
            if (rowData.ShowSelectButton)
            {
                // don't raise its click event on item tapped
                return false;
            }

            return base.ShouldRaiseClickEventOnItemTapped(rowData);
        }

        /// <summary>
        /// Only context menu items are kept; any other child object is ignored.
        /// </summary>
        public override void AddChildObject(MiriTro.Interfaces.IMiriTroObject childObject)
        {
            if (childObject is MiriTroContextMenuItem)
            {
                _contextMenuItems.Add(childObject as MiriTroContextMenuItem);
            }
        }

        public override void SetUIProperty(Enumerations.ObjectPropertyTypes objectPropertyType, object value)
        {
            // The base class handles the property first; this class then records the two text
            // properties, which expect a string or null.
            base.SetUIProperty(objectPropertyType, value);

            switch (objectPropertyType)
            {
                case Enumerations.ObjectPropertyTypes.DisplayText:
                    this.DisplayText = (string)value;
                    break;

                case Enumerations.ObjectPropertyTypes.ToolTipText:
                    this.ToolTipText = (string)value;
                    break;
            }
        }

        protected override void OnDisposed()
        {
            // The menu collection is released before base disposal; rows reading it through their
            // parent after this are not covered here.
            Helpers.ReleaseAll(ref _contextMenuItems);

            base.OnDisposed();
        }

        /// <summary>
        /// Explicit interface implementation that exposes the base class's IsEnabled.
        /// </summary>
        bool MiriTro.Interfaces.IMiriTroObject.IsEnabled => base.IsEnabled;

        /// <summary>
        /// data class holding data row's main contents
        /// </summary>
        public class MainRowData : MiriTroCollectionViewRowData
        {
            public string Line1 { get; set; } = "";

            public string Line2 { get; set; } = "";

            public ImageSource ImageSource { get; set; }

            public bool ShowSelectButton { get; set; }

            /// <summary>
            /// True exactly when an image was assigned; BindImage and Equals both rely on it.
            /// </summary>
            public bool IsImageVisible => ImageSource != null;

            /// <summary>
            /// If there is a line of content from either <see cref="Line1"/> or <see cref="Line2"/> have empty value, this return <c>true</c> otherwise returns <c>false</c>
            /// </summary>
            public bool IsSingleLine => string.IsNullOrWhiteSpace(Line1) || string.IsNullOrWhiteSpace(Line2);

            /// <summary>
            /// If there are two lines of content on both <see cref="Line1"/> and <see cref="Line2"/>, this returns <c>true</c> otherwise returns <c>false</c>
            /// </summary>
            public bool IsMultiLine => !IsSingleLine;

            /// <summary>
            /// Returned the non-empty line either <see cref="Line2"/> or <see cref="Line1"/> going preference on <see cref="Line2"/>
            /// </summary>
            public string SingleLine => !string.IsNullOrWhiteSpace(Line2) ? Line2 : Line1;

            /// <summary>
            /// Two rows are equal only when base equality holds and their lines, image and button
            /// flag match. Style, Selected and BoundData are not compared here.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!base.Equals(obj))
                {
                    return false;
                }

                MainRowData other = obj as MainRowData;

                if (other == null)
                {
                    return false;
                }

                if (!string.Equals(this.Line1, other.Line1))
                {
                    return false;
                }

                if (!string.Equals(this.Line2, other.Line2))
                {
                    return false;
                }

                // When this image is null, the condition becomes !null ?? false, which is false,
                // so the image comparison is skipped; a null image against a non-null one is then
                // caught by the IsImageVisible check below.
                if (!this.ImageSource?.Equals(other.ImageSource) ?? false)
                {
                    return false;
                }

                if (this.ShowSelectButton != other.ShowSelectButton)
                {
                    return false;
                }

                if (this.IsImageVisible != other.IsImageVisible)
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Combines the base hash with the same fields Equals compares. The derived properties
            /// added after them depend only on the lines and the image, so rows that are equal
            /// still get equal hashes.
            /// </summary>
            public override int GetHashCode()
            {
                HashCode hashCode = new HashCode();

                hashCode.Add(base.GetHashCode());

                hashCode.Add(this.Line1);
                hashCode.Add(this.Line2);
                hashCode.Add(this.ImageSource);
                hashCode.Add(this.ShowSelectButton);
                hashCode.Add(this.IsImageVisible);
                hashCode.Add(this.IsSingleLine);
                hashCode.Add(this.IsMultiLine);
                hashCode.Add(this.SingleLine);

                return hashCode.ToHashCode();
            }
        }

        /// <summary>
        /// A grid row laid out as image (auto width), text (star) and select button (auto) across
        /// two rows, with its controls created the first time they are needed.
        /// </summary>
        private class MainRowView : RowView
        {
            private Image _image;
            private Label _label, _label1, _label2;

            private MiriTroButton _selectButton;

            private MiriTroListView _parent;

            private MainRowData _boundRowData;

            /// <summary>
            /// Read from the parent, so it becomes null once _parent is released in OnDisposed.
            /// </summary>
            protected override MiriTroContextMenuItemCollection ContextMenuItems => _parent?._contextMenuItems;

            public MainRowView(MiriTroListView parent) : base(typeof(MainRowData))
            {
                _parent = parent;

                Padding = new Thickness(5, 5);

                RowSpacing = 1;
                ColumnSpacing = 1;

                HorizontalOptions = LayoutOptions.FillAndExpand;
                VerticalOptions = LayoutOptions.Center;
                HeightRequest = 40;
                // The grid takes no input itself, but CascadeInputTransparent false lets children
                // receive it; the labels and image set InputTransparent themselves, which leaves
                // the select button as the one control that takes presses.
                InputTransparent = true;
                CascadeInputTransparent = false;

                // columns defintions
                ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
                ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

                // rows definitions
                RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
                RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
            }

            /// <summary>
            /// A binding context that is not MainRowData arrives as null.
            /// </summary>
            protected override void OnBindingContextChanged()
            {
                base.OnBindingContextChanged();

                SetBoundRowData(BindingContext as MainRowData);
            }

            /// <summary>
            /// Responsible for rendering row content
            /// </summary>
            private void SetBoundRowData(MainRowData boundRowData)
            {
                // MainRowData overrides Equals but not ==, so this is a reference check; a new
                // instance equal to the old one is still rebound.
                if (_boundRowData == boundRowData)
                {
                    return;
                }

                if (IsDisposed)
                {
                    return;
                }

                _boundRowData = boundRowData;

                // A null row is stored and the method returns early, so controls from the previous
                // row keep their current content and visibility.
                if (_boundRowData == null)
                {
                    return;
                }

                // Each Bind step creates its control on first use and afterwards only toggles
                // visibility and updates content, so a reused row view keeps its controls.
                BindLabel();
                BindLabel1();
                BindLabel2();
                BindImage();
                BindSelectButton();
            }

            /// <summary>
            /// The single-line label spans both grid rows of the middle column so the text is
            /// centred vertically; it shows SingleLine, for example "Ann" when Line1 is "Ann" and
            /// Line2 is blank.
            /// </summary>
            private void BindLabel()
            {
                if (_boundRowData?.IsSingleLine == true)
                {
                    if (_label == null)
                    {
                        _label = new Label()
                        {
                            LineBreakMode = LineBreakMode.TailTruncation,
                            VerticalTextAlignment = TextAlignment.Center,
                            InputTransparent = true
                        };

                        Children.Add(_label, 1, 2, 0, 2);
                    }

                    _label.IsVisible = true;

                    _label.Text = _boundRowData.SingleLine;

                    _boundRowData.Style.ApplyLabelStyle(_label);
                }
                else
                {
                    if (_label != null)
                        _label.IsVisible = false;
                }
            }

            /// <summary>
            /// Shown only for two-line rows, in the top cell of the middle column.
            /// </summary>
            private void BindLabel1()
            {
                if (_boundRowData?.IsMultiLine == true)
                {
                    if (_label1 == null)
                    {
                        _label1 = new Label()
                        {
                            LineBreakMode = LineBreakMode.TailTruncation,
                            InputTransparent = true
                        };

                        Children.Add(_label1, 1, 2, 0, 1);
                    }

                    _label1.IsVisible = true;

                    _label1.Text = _boundRowData.Line1;

                    _boundRowData.Style.ApplyLabelStyle(_label1);
                }
                else
                {
                    if (_label1 != null)
                        _label1.IsVisible = false;
                }
            }

            /// <summary>
            /// Shown only for two-line rows, in the bottom cell of the middle column, under Line1.
            /// </summary>
            private void BindLabel2()
            {
                if (_boundRowData?.IsMultiLine == true)
                {
                    if (_label2 == null)
                    {
                        _label2 = new Label()
                        {
                            LineBreakMode = LineBreakMode.TailTruncation,
                            InputTransparent = true
                        };

                        Children.Add(_label2, 1, 2, 1, 2);
                    }

                    _label2.IsVisible = true;

                    _label2.Text = _boundRowData.Line2;

                    _boundRowData.Style.ApplyLabelStyle(_label2);
                }
                else
                {
                    if (_label2 != null)
                        _label2.IsVisible = false;
                }
            }

            /// <summary>
            /// The image sits in the first column and spans both rows, with a 40-unit width
            /// request.
            /// </summary>
            private void BindImage()
            {
                if (_boundRowData?.IsImageVisible == true)
                {
                    if (_image == null)
                    {
                        _image = new Image()
                        {
                            WidthRequest = 40,
                            InputTransparent = true
                        };

                        Children.Add(_image, 0, 1, 0, 2);
                    }

                    _image.IsVisible = true;
                    _image.Source = _boundRowData.ImageSource;
                }
                else
                {
                    if (_image != null)
                        _image.IsVisible = false;
                }
            }

            /// <summary>
            /// Created once, in the third column across both rows. The image and handler are taken
            /// from the parent at creation, so a later change to ButtonSelectImage does not reach
            /// buttons that already exist.
            /// </summary>
            private void BindSelectButton()
            {
                if (_boundRowData?.ShowSelectButton == true)
                {
                    if (_selectButton == null)
                    {
                        _selectButton = new MiriTroButton(null)
                        {
                            ImageSource = _parent.ButtonSelectImage,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            HorizontalOptions = LayoutOptions.EndAndExpand,
                            Padding = new Thickness(0, 0, 9, 0),
                            MinimumWidthRequest = 40,
                            ToolTipText = Managers.LocalizationManager.t("Select and return item")

                        };

                        _selectButton.SetSinglePressed(_parent.SelectButton_SinglePressed);

                        Children.Add(_selectButton, 2, 3, 0, 2);
                    }

                    _selectButton.IsVisible = true;
                }
                else
                {
                    if (_selectButton != null)
                        _selectButton.IsVisible = false;
                }
            }

            /// <summary>
            /// Releases the child controls and clears the parent and row references.
            /// </summary>
            protected override void OnDisposed()
            {
                Helpers.Release(ref _label);
                Helpers.Release(ref _label1);
                Helpers.Release(ref _label2);
                Helpers.Release(ref _parent);
                Helpers.Release(ref _boundRowData);
                Helpers.Release(ref _image);
                Helpers.Release(ref _selectButton);

                base.OnDisposed();
            }

            public override string GetAccessibilityName()
            {
                return _parent.ToolTipText;
            }

            /// <summary>
            /// A single-line row with visible text reports that text. Otherwise both lines are
            /// passed to ConcatNonWhiteSpaceStrings with a ", " separator; for example Line1 "Ann"
            /// and Line2 "Room 4" give "Ann, Room 4".
            /// </summary>
            public override string GetAccessibilityValues()
            {
                if(_boundRowData == null)
                {
                    return null;
                }

                if(_boundRowData.IsSingleLine && !string.IsNullOrWhiteSpace(_boundRowData.SingleLine))
                {
                    return _boundRowData.SingleLine;
                }

                return Helpers.ConcatNonWhiteSpaceStrings(", ", _boundRowData.Line1, _boundRowData.Line2);
            }

            /// <summary>
            /// Only the select button is added to the view order; the labels and image are left
            /// out.
            /// </summary>
            public override void SetupViewOrder(Navigation.IViewOrderCollection viewOrder)
            {
                viewOrder.Add(_selectButton);
            }
        }
    }
}

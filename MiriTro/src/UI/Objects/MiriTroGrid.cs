/*
 * Turns a server payload of column names and row arrays into row objects, lays them out as
 * Xamarin.Forms views driven by column templates, and sends back only the cells the user edited.
 * PayloadProcessor uses a GridTemplateLoader per template to find where each template column sits
 * in the payload, then emits MainRowData rows, with a GroupingRowData inserted whenever the
 * grouping cells change. Each MainRowView is laid out once by RowLayoutEngine into CellView and
 * MergePanel items, and each CellView rebinds to whichever RowData becomes its binding context.
 * Entry edits go through CellValueData.Value, which converts the text, flags the cell Modified and
 * marks the grid to save; GeneratePayloadData collects those cells and
 * GridSaveStatus.ClearMarkToSave resets the flags. The MiriTroObjectMembers setter must run before
 * children are added or payloads parsed, because it creates the main template they depend on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using MiriTro.Enumerations;
using MiriTro.Managers;
using MiriTro.ServerModels;
using MiriTro.UI.Navigation;
using MiriTro.Interfaces;
using MiriTro.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MiriTro.UI.Objects
{
    /// <summary>
    /// Grid object whose rows are RowData subclasses; the subclass of a row decides which template,
    /// view and event members it uses.
    /// </summary>
    public class MiriTroGrid : MiriTroCollectionView<MiriTroGrid.RowData>
    {
        /// <summary>
        /// Exists only after a header column arrives and the server supports dynamic headers; while
        /// it is set, the title row is suppressed and a header row is shown instead.
        /// </summary>
        private MiriTroGridHeaderTemplate _headerTemplate;

        /// <summary>
        /// Template for ordinary rows, created in Init; columns and context menu items land here
        /// until a grouping template is added.
        /// </summary>
        private MiriTroGridTemplate _mainTemplate;
        /// <summary>
        /// Set by a MiriTroGridGroupingTemplate child; from then on new columns and context menu
        /// items go to it instead of the main template, and IsGrouped reports true.
        /// </summary>
        private MiriTroGridGroupingTemplate _groupingTemplate;

        /// <summary>
        /// Recreated on every Init; tracks whether any editable cell has changed since the last
        /// clear.
        /// </summary>
        private GridSaveStatus _saveStatus;

        /// <summary>
        /// Assigning this property is the grid's initialization step, not just a store of the
        /// members.
        /// </summary>
        public override MiriTroObjectMembers MiriTroObjectMembers
        {
            get => base.MiriTroObjectMembers;
            // Every assignment runs Init, which replaces the save status and main template, so
            // columns added to an earlier main template are no longer used.
            set => Init(value);
        }

        public override IMiriTroObjectSaveStatus SaveStatus => _saveStatus;

        public MiriTroGrid(IMiriTroPanel miriTroPanel) : base(miriTroPanel)
        {
        }

        /// <summary>
        /// Finds the first main-template column with this name, then the first loaded row whose
        /// ItemID.ID equals id, replaces that cell with a fresh one from CreateCellData and redraws
        /// the row. If either the column or the row is not found, nothing changes.
        /// </summary>
        public void SetGridColumnValue(int id, string columnName, object columnValue)
        {
            // No payload has been loaded yet, so there is no row to update.
            if (Data == null)
                return;

            for (var colIndex = 0; colIndex < _mainTemplate.Columns.Count; colIndex++)
            {
                // Names are compared exactly, so the match is case-sensitive.
                if (_mainTemplate.Columns[colIndex].MiriTroObjectMembers.Name == columnName)
                {
                    for (int rowIndex = 0; rowIndex < Data.Count; rowIndex++)
                    {
                        if (Data[rowIndex].ItemID.ID == id)
                        {
                            // The cast exposes SetCellData, which RowData implements only
                            // explicitly.
                            var rowData = (IRowData) Data[rowIndex];
                            // For a Label column CreateCellData builds a title cell, so
                            // columnValue is ignored there.
                            rowData.SetCellData(colIndex, CreateCellData(_mainTemplate, colIndex, columnValue));
                            InvalidateRow(rowIndex);
                            return;
                        }
                    }
                    // The column matched but no row carries the id; later columns with the same
                    // name are not tried.
                    return;
                }
            }
        }

        private void InvalidateRow(int index)
        {
            // Writes the same row object back through Data's indexer so the row is treated as
            // replaced and redrawn although the object itself is unchanged.
            Data[index] = Data[index];
        }

        private void Init(MiriTroObjectMembers value)
        {
            // Members are stored on the base first, since the template and save status built below
            // read them from the grid.
            base.MiriTroObjectMembers = value;
            IsEnabled = true;
            _saveStatus = new GridSaveStatus(this);

            _mainTemplate = new MiriTroGridTemplate(this);
        }

        /// <summary>
        /// Returns null unless the save status is marked and data is loaded. Otherwise only rows
        /// with at least one modified CellValueData appear, each as {"ID": row id, "Values":
        /// {column object id: value}}. Example: editing column object 12 to 5 on row 7 yields Rows
        /// [{"ID":7,"Values":{"12":5}}]. Label cells and data-only cells are never sent.
        /// </summary>
        public override JObject GeneratePayloadData()
        {
            if (!SaveStatus.IsMarkToSave())
                return null;

            var rowContainer = new JArray();
            foreach (var rowData in Data)
            {
                // Both containers are created lazily on the first modified cell of the row, so
                // untouched rows add nothing to the array.
                JObject rowContainerRow = null;
                JObject rowContainerRowItemContainer = null;

                foreach (var cellValueData in rowData.Cells.OfType<CellValueData>())
                {
                    if (cellValueData.Modified)
                    {
                        if (rowContainerRow == null)
                        {
                            rowContainerRowItemContainer = new JObject();
                            rowContainerRow = new JObject
                            {
                                ["ID"] = rowData.ItemID.ID,
                                ["Values"] = rowContainerRowItemContainer
                            };
                            rowContainer.Add(rowContainerRow);
                        }

                        // The column is taken from the cell's own template, which for grouping
                        // rows is the grouping template rather than the main one.
                        var miriTroGridColumn = cellValueData.GridTemplate.Columns[cellValueData.ColumnIndex];
                        // Values that are already JSON tokens are added as they are; anything else
                        // is wrapped in a JValue, keyed by the column's object id as text.
                        if (cellValueData.Value is JToken)
                        {
                            rowContainerRowItemContainer.Add(miriTroGridColumn.MiriTroObjectMembers.ObjectId.ToString(), cellValueData.Value as JToken);
                        }
                        else
                        {
                            rowContainerRowItemContainer.Add(miriTroGridColumn.MiriTroObjectMembers.ObjectId.ToString(), new JValue(cellValueData.Value));
                        }
                    }
                }
            }

            // Once marked to save, the result always carries a Rows array, possibly empty, plus
            // the grid's id and type id.
            return new JObject
            {
                ["Rows"] = rowContainer,
                ["ID"] = MiriTroObjectMembers.ObjectId,
                ["ObjectTypeId"] = MiriTroObjectMembers.ObjectTypeId
            };
        }

        /// <summary>
        /// Routes a child by its runtime type. Because columns and menu items go to the grouping
        /// template once one exists, the order of AddChildObject calls decides which template a
        /// column belongs to. Types not listed are ignored.
        /// </summary>
        public override void AddChildObject(IMiriTroObject childObject)
        {
            switch (childObject)
            {
                case MiriTroGridHeaderColumn headerColumn:
                    // Without server support for dynamic headers, header columns are dropped and
                    // the title row is used instead.
                    if (ServerFeaturesManager.GRID_DYNAMIC_HEADERS.Supports())
                    {
                        // The header template is created by the first header column and reused by
                        // the rest.
                        _headerTemplate ??= new MiriTroGridHeaderTemplate(this);
                        _headerTemplate.AddGridColumn(headerColumn);
                    }

                    break;
                case MiriTroGridColumn gridColumn:
                    (_groupingTemplate ?? _mainTemplate).AddGridColumn(gridColumn);
                    break;
                case MiriTroContextMenuItem gridContextMenuItem:
                    (_groupingTemplate ?? _mainTemplate).AddContextMenuItem(gridContextMenuItem);
                    break;
                case MiriTroGridGroupingTemplate gridGroupingTemplate:
                    // A second grouping template throws, so a grid has at most one grouping level.
                    if (_groupingTemplate != null)
                    {
                        throw new Exception("Only one grouping is allowed");
                    }
                    _groupingTemplate = gridGroupingTemplate;
                    break;
            }
        }

        /// <summary>
        /// With a header template there is no title row. Otherwise one CellLabelData per main
        /// column is built, holding the column title. If no column would be shown (Label columns
        /// and empty titles are hidden by TitleRowData), null is returned so no title row appears.
        /// </summary>
        protected override RowData GetTitleData()
        {
            if (_headerTemplate != null)
                return null;

            bool hasOnlyEmptyCells = true;
            var titleRowData = new TitleRowData(_mainTemplate);
            for (int colIndex = 0; colIndex < _mainTemplate.Columns.Count; colIndex++)
            {
                var cellLabelData = new CellLabelData(_mainTemplate, colIndex);
                ((IRowData) titleRowData).AddCellData(cellLabelData);

                // The cell must be added before this call, since ShouldDisplayCell reads Cells by
                // index.
                if (titleRowData.ShouldDisplayCell(colIndex))
                {
                    hasOnlyEmptyCells = false;
                }
            }

            if (hasOnlyEmptyCells)
                return null;

            return titleRowData;
        }

        protected override Type RowGroupingDataType => typeof(GroupingRowData);

        protected override bool IsGrouped => _groupingTemplate != null;

        /// <summary>
        /// Main rows use the public constructor, which allows editing and binds to row data later.
        /// </summary>
        protected override RowView CreateRowView()
        {
            return new MainRowView(_mainTemplate, typeof(MainRowData));
        }

        /// <summary>
        /// Grouping rows use the same view class with the grouping template, so their cells are
        /// laid out the same way.
        /// </summary>
        protected override RowView CreateGroupRowView()
        {
            return new MainRowView(_groupingTemplate, typeof(GroupingRowData));
        }

        /// <summary>
        /// No title data, or a header template taking its place, means no title view.
        /// </summary>
        protected override RowView CreateTitleRowView(RowData titleRowData)
        {
            if (titleRowData == null)
                return null;

            if (_headerTemplate != null)
                return null;

            return new TitleRowView(_mainTemplate, titleRowData as TitleRowData);
        }

        /// <summary>
        /// A header view exists only with a header template; headerRowData may be null when the
        /// payload had no single header row.
        /// </summary>
        protected override RowView CreateHeaderRowView(RowData headerRowData)
        {
            if (_headerTemplate == null)
                return null;

            return new HeaderRowView(_headerTemplate, headerRowData as HeaderRowData);
        }

        protected override PayloadResult ParsePayloadResult(Context context, JToken payloadData)
        {
            // All parsing happens in the PayloadProcessor constructor; only its result is kept.
            return new PayloadProcessor(this, payloadData).PayloadResult;
        }

        /// <summary>
        /// Events raised from a grouping row use the grouping template's members, so handlers see
        /// the grouping object instead of the grid.
        /// </summary>
        protected override MiriTroObjectMembers GetMiriTroObjectMembersForEvents(RowData rowData)
        {
            return rowData is GroupingRowData
                ? _groupingTemplate.MiriTroObjectMembers
                : base.GetMiriTroObjectMembersForEvents(rowData);
        }

        /// <summary>
        /// Label columns get a cell showing the column title; every other type gets a CellValueData
        /// holding the payload value and linked to this grid, so edits can mark it to save.
        /// </summary>
        private MiriTroGridVisibleCellData CreateCellData(MiriTroGridTemplate gridTemplate, int colIndex, object cellValue)
        {
            MiriTroGridVisibleCellData retVal;
            if (gridTemplate.Columns[colIndex].ColumnObjectType == ColumnObjectTypes.Label)
            {
                retVal = new CellLabelData(gridTemplate, colIndex);
            }
            else
            {
                retVal = new CellValueData(this, gridTemplate, colIndex, cellValue);
            }

            return retVal;
        }

        /// <summary>
        /// Data-only cells are kept on the row but never displayed or sent back.
        /// </summary>
        private MiriTroGridDataOnlyCellData CreateDataOnlyCellData(MiriTroGridTemplate gridTemplate, int colIndex, object cellValue)
        {
            return new MiriTroGridDataOnlyCellData(gridTemplate, colIndex, cellValue);
        }

        /// <summary>
        /// Joins the non-empty accessibility values of the IGridItem children with ", ", skipping
        /// other children. Example: values "Name Bob", null and "3" give "Name Bob, 3".
        /// </summary>
        private static string GenerateAcessibilityValues(IEnumerable<object> items)
        {
            return string.Join(", ", items.OfType<IGridItem>()
                                                 .Select(c => c.GetAcessibilityValue())
                                                 .Where(d => !string.IsNullOrEmpty(d)));
        }

        /// <summary>
        /// Each grid item adds its own focusable controls in child order.
        /// </summary>
        private static void SetupChildrenViewOrder(Layout layout, IViewOrderCollection viewOrder)
        {
            foreach (var child in layout.Children.OfType<IGridItem>())
            {
                child.SetupViewOrder(viewOrder);
            }
        }

        /// <summary>
        /// Releases the templates and save status before the base teardown runs.
        /// </summary>
        protected override void OnDisposed()
        {
            Helpers.Release(ref _headerTemplate);
            Helpers.Release(ref _mainTemplate);
            Helpers.Release(ref _groupingTemplate);
            Helpers.Release(ref _saveStatus);

            base.OnDisposed();
        }
        
        /// <summary>
        /// Pulls format, convert type, masking and translate flags from the template column at
        /// columnIndex and hands them to the base cell, so value cells follow their column's
        /// settings.
        /// </summary>
        private abstract class CellData : MiriTroGridVisibleCellData
        {
            protected CellData(MiriTroGridTemplate gridTemplate, int columnIndex, object value)
                : base(gridTemplate,
                       value,
                       columnIndex,
                       gridTemplate.Columns[columnIndex].Format,
                       gridTemplate.Columns[columnIndex].ColumnConvertType,
                       gridTemplate.Columns[columnIndex].IsPermissionMasked(),
                       gridTemplate.Columns[columnIndex].HasTranslateTag())
            {
            }
        }

        /// <summary>
        /// Cell showing the column title with no format, masking or translation; it is never
        /// clickable and its style is one point larger and bold.
        /// </summary>
        private class CellLabelData : MiriTroGridVisibleCellData
        {
            public override bool CanClick => false;

            public CellLabelData(MiriTroGridTemplate gridTemplate, int columnIndex)
                : base(gridTemplate, gridTemplate.Columns[columnIndex].Title, columnIndex, null, null, false, false)
            {
                Style.FontSize += 1;
                Style.FontAttributes |= FontAttributes.Bold;
            }
        }

        /// <summary>
        /// Editable cell value: the Value setter converts input to the column type and records
        /// whether the user changed it.
        /// </summary>
        private class CellValueData : CellData
        {
            /// <summary>
            /// Null only when built without a grid; then values are stored raw and never mark a
            /// save.
            /// </summary>
            public MiriTroGrid Grid { get; private set; }

            public bool Modified { get; private set; }

            /// <summary>
            /// Writes go through SetValue, so conversion and modification tracking apply to every
            /// assignment.
            /// </summary>
            public override object Value
            {
                get => base.Value;
                set => SetValue(value);
            }

            public CellValueData(MiriTroGrid grid, MiriTroGridTemplate gridTemplate, int columnIndex, object value)
                : base(gridTemplate, columnIndex, value)
            {
                Grid = grid;
            }

            /// <summary>
            /// Called for each cell by GridSaveStatus.ClearMarkToSave after a save.
            /// </summary>
            public void ClearModified()
            {
                Modified = false;
            }

            /// <summary>
            /// Value-type columns get their default, such as 0 for Int32 or 0m for Decimal; other
            /// types get null. Clearing an Integer entry therefore stores 0.
            /// </summary>
            private object GetDefaultValue()
            {
                if (GridTemplate.Columns[ColumnIndex].ColumnConvertType.IsValueType)
                    return Activator.CreateInstance(GridTemplate.Columns[ColumnIndex].ColumnConvertType);

                return null;
            }

            /// <summary>
            /// Converts the input, returns early if the value is unchanged, then stores it. Only
            /// columns that are neither read-only nor permission read-only set Modified and mark
            /// the grid to save. Any exception, such as converting "abc" to Int32, leaves the
            /// previous value in place.
            /// </summary>
            private void SetValue(object value)
            {
                try
                {
                    var valueOld = base.Value;
                    var valueNew = GetNewValue(value);

                    // Comparison is on converted values, so retyping "5" over a stored 5 changes
                    // nothing and marks nothing.
                    if (Equals(valueOld, valueNew))
                    {
                        return;
                    }

                    base.Value = valueNew;

                    if (Grid != null && !GridTemplate.Columns[ColumnIndex].IsReadOnly && !GridTemplate.Columns[ColumnIndex].IsPermissionReadOnly())
                    {
                        Modified = true;

                        Grid.SaveStatus.MarkToSave();
                    }
                }
                catch
                {
                }
            }

            /// <summary>
            /// Without template or grid the value passes through unchanged. Null or whitespace text
            /// becomes the column default; anything else goes through Convert.ChangeType, so "12"
            /// becomes 12 for an Int32 column, and decimal text is parsed with the current culture.
            /// </summary>
            private object GetNewValue(object value)
            {
                if (GridTemplate == null || Grid == null)
                    return value;

                if (value == null || (value is string && string.IsNullOrWhiteSpace(value as string)))
                    return GetDefaultValue();

                return Convert.ChangeType(value, GridTemplate.Columns[ColumnIndex].ColumnConvertType);
            }
        }

        /// <summary>
        /// View for one column of a row. It is created once per column when the row is laid out,
        /// picks an entry or a button at construction, and on each rebind shows that control or a
        /// lazily created label, image and click overlay.
        /// </summary>
        private class CellView : Xamarin.Forms.Grid, IDisposable, IGridItem
        {
            private MiriTroGridColumn _miriTroGridColumn;
            private MiriTroGridTemplate _gridTemplate;

            private MiriTroEntry _entry;
            private MiriTroButton _button;
            private MiriTroGesturesContentView _cellClick;
            private Label _label;
            private Image _image;
            private ContentView _imageContainer;

            /// <summary>
            /// True for cells of title and header rows, which align label text to the top and skip
            /// tooltips in accessibility text.
            /// </summary>
            private readonly bool _isTitleItem;
            private readonly bool _allowEdit;
            private readonly int _columnIndex;

            private RowData _boundRowData;
            /// <summary>
            /// Kept at Binding while content is written into the views, so OnEntryTextChanged does
            /// not push that text back into the cell.
            /// </summary>
            private BindingStates _bindingState;

            public MiriTroGridColumn MiriTroGridColumn => _miriTroGridColumn;

            /// <summary>
            /// The cell of the bound row at this view's column; null while no row is bound.
            /// </summary>
            private MiriTroGridVisibleCellData BoundCellData => _boundRowData?.Cells[_columnIndex];

            private readonly Disposer _disposer = new Disposer();

            public CellView(MiriTroGridTemplate gridTemplate, int columnIndex, bool isTitleItem, bool allowEdit)
            {
                _gridTemplate = gridTemplate;
                _miriTroGridColumn = _gridTemplate.Columns[columnIndex];
                _columnIndex = columnIndex;
                _isTitleItem = isTitleItem;
                _allowEdit = allowEdit;

                // The cell itself ignores touches while its children, such as the entry, button
                // and click overlay, still receive them.
                InputTransparent = true;
                CascadeInputTransparent = false;

                InitContent();
            }

            /// <summary>
            /// An entry takes precedence; a button is tried only when no entry was made. Other
            /// column types get neither and rely on the label and image.
            /// </summary>
            private void InitContent()
            {
                if (TryInitEntry())
                    return;

                TryInitButton();
            }

            /// <summary>
            /// An entry is made only for editable rows (not title or header rows) and writable
            /// columns of type Integer, Text or Decimal. Only Integer sets IsNumeric; Decimal keeps
            /// a general keyboard.
            /// </summary>
            private bool TryInitEntry()
            {
                if (!_allowEdit)
                    return false;

                if (MiriTroGridColumn.IsReadOnly)
                    return false;

                if (MiriTroGridColumn.IsPermissionReadOnly())
                    return false;

                if (MiriTroGridColumn.ColumnObjectType != ColumnObjectTypes.Integer &&
                    MiriTroGridColumn.ColumnObjectType != ColumnObjectTypes.Text &&
                    MiriTroGridColumn.ColumnObjectType != ColumnObjectTypes.Decimal)
                {
                    return false;
                }

                _entry = new MiriTroEntry(null)
                {
                    IsNumeric = MiriTroGridColumn.ColumnObjectType == ColumnObjectTypes.Integer,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(2, 5),
                    HeightRequest = 40,
                    SelectAllOnFocus = true,
                    Placeholder = MiriTroGridColumn.ToolTipText,
                    DisplayPlaceholder = MiriTroGridColumn.DisplayPlaceholder
                };
                _entry.TextChanged += OnEntryTextChanged;
                Children.Add(_entry);
                return true;
            }

            /// <summary>
            /// Only Button columns get a button; it is disabled when the column is permission
            /// read-only, and it gets a click handler only if the column has a Click event.
            /// </summary>
            private bool TryInitButton()
            {
                if (MiriTroGridColumn.ColumnObjectType != ColumnObjectTypes.Button)
                    return false;

                _button = new MiriTroButton(null)
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Padding = new Thickness(2, 2, 4.5, 2),
                    MinimumWidthRequest = 40,
                    IsEnabled = !MiriTroGridColumn.IsPermissionReadOnly()
                };

                if (MiriTroGridColumn.MiriTroObjectMembers.ContainsEvent(EventTypes.Click))
                    _button.SetSinglePressed(OnCellSinglePressed);

                _button.ToolTipText = MiriTroGridColumn.ToolTipText;
                Children.Add(_button);
                return true;
            }

            /// <summary>
            /// Selects the bound row first so the click handler sees it as the current item, then
            /// runs the column's Click handler through InvokeUIAction with a delayed progress
            /// indicator.
            /// </summary>
            private async void OnCellSinglePressed(object sender)
            {
                _gridTemplate.Grid.SetSelectedItem(_boundRowData);
                await Helpers.InvokeUIAction(MiriTroGridColumn.MiriTroForm, async () =>
                {
                    await MiriTroGridColumn.MiriTroObjectMembers.InvokeHandlerAndEvent(_gridTemplate.Grid, EventTypes.Click);
                }, ProgressTypes.Delayed, true);
            }

            protected override void OnBindingContextChanged()
            {
                base.OnBindingContextChanged();

                // Any context that is not RowData unbinds the cell.
                SetBoundRowData(BindingContext as RowData);
            }

            /// <summary>
            /// Rebinding the same row is skipped. After disposal the reference is stored but no
            /// views are touched. With no cell for this column the views keep their earlier
            /// content. The finally block sets Bounded even when binding throws, so later entry
            /// edits are not blocked for good.
            /// </summary>
            private void SetBoundRowData(RowData boundRowData)
            {
                if (ReferenceEquals(_boundRowData, boundRowData))
                    return;

                _boundRowData = boundRowData;
                _bindingState = BindingStates.Unbound;

                if (_disposer.IsDisposed)
                    return;

                if (BoundCellData == null)
                    return;

                try
                {
                    _bindingState = BindingStates.Binding;
                    BindContent();
                    // Collapsed hides the whole cell; any other visibility shows it.
                    IsVisible = BoundCellData?.Visiblity != Visiblities.Collapsed;
                    BoundCellData?.Style?.ApplyViewStyle(this);
                }
                finally
                {
                    _bindingState = BindingStates.Bounded;
                }
            }

            /// <summary>
            /// An entry or button that binds successfully ends the work. If either is present but
            /// its cell is disabled or not clickable, it hides itself and the cell falls through to
            /// the label, image and click overlay, showing the value read-only.
            /// </summary>
            private void BindContent()
            {
                if (TryBindEntry())
                    return;

                if (TryBindButton())
                    return;

                BindLabel();
                BindImage();
                BindCellClick();
            }

            private bool TryBindEntry()
            {
                if (_entry == null)
                    return false;

                if (!BoundCellData.IsEnabled)
                {
                    // Clearing the text here does not write back, because the binding state is
                    // still Binding.
                    _entry.Text = "";
                    _entry.IsVisible = false;
                    return false;
                }

                _entry.IsVisible = true;

                // Masked columns always show asterisks instead of the value.
                if (MiriTroGridColumn.IsPermissionMasked())
                    _entry.Text = "****";
                else
                    _entry.Text = BoundCellData?.Value?.ToString();

                return true;
            }

            private bool TryBindButton()
            {
                if (_button == null)
                    return false;

                if (!BoundCellData.CanClick)
                {
                    _button.IsVisible = false;
                    _button.ImageSource = null;
                    return false;
                }

                _button.IsVisible = true;
                _button.ImageSource = BoundCellData.ImageSource;
                return true;
            }

            /// <summary>
            /// A label is shown whenever the cell has no image; it is created on first need and
            /// then reused across rebinds.
            /// </summary>
            private void BindLabel()
            {
                if (BoundCellData != null && BoundCellData.ImageSource == null)
                {
                    if (_label == null)
                    {
                        _label = new Label
                        {
                            InputTransparent = true,
                            LineBreakMode = MiriTroGridColumn.DisableWordWrap
                                ? LineBreakMode.TailTruncation
                                : LineBreakMode.WordWrap,
                            MaxLines = MiriTroGridColumn.MaxLines(_gridTemplate),
                            VerticalTextAlignment = _isTitleItem ? TextAlignment.Start : TextAlignment.Center,
                            VerticalOptions = LayoutOptions.FillAndExpand
                        };
                        Children.Add(_label);
                    }

                    BoundCellData?.Style?.ApplyLabelStyle(_label);
                    _label.Text = BoundCellData?.ValueFormatted;
                    _label.IsVisible = true;
                }
                else
                {
                    if (_label != null)
                    {
                        _label.IsVisible = false;
                    }
                }
            }

            /// <summary>
            /// Shows the cell image in a padded container. Width and vertical alignment are applied
            /// only when the image is first created, so later rebinds change just the source. Cells
            /// without an image hide the container and drop the source.
            /// </summary>
            private void BindImage()
            {
                if (BoundCellData.ImageSource != null)
                {
                    if (_image == null)
                    {
                        _image = new Image
                        {
                            Source = BoundCellData.ImageSource,
                            Margin = new Thickness(2),
                            Aspect = Aspect.AspectFit
                        };

                        // Fixed width and vertical alignment for images depend on a server
                        // feature; without it the image keeps default layout.
                        if (ServerFeaturesManager.GRID_FEATURES_2.Supports())
                        {
                            if (MiriTroGridColumn.MiriTroObjectMembers.Width > 0)
                            {
                                _image.WidthRequest = MiriTroGridColumn.MiriTroObjectMembers.Width;
                                _image.HorizontalOptions = LayoutOptions.Center;
                            }

                            if (BoundCellData?.Style != null)
                            {
                                switch (BoundCellData.Style.Alignments.Vertical)
                                {
                                    case TextAlignment.Start:
                                        _image.VerticalOptions = LayoutOptions.Start;
                                        break;

                                    case TextAlignment.End:
                                        _image.VerticalOptions = LayoutOptions.End;
                                        break;
                                }
                            }
                        }

                        _imageContainer = new ContentView
                        {
                            Content = _image,
                            InputTransparent = true
                        };

                        Children.Add(_imageContainer);
                    }
                    else
                    {
                        _image.Source = BoundCellData.ImageSource;
                    }

                    _imageContainer.IsVisible = true;
                    // Style padding wins; 2 is used when the style has none.
                    _imageContainer.Padding = BoundCellData.Style.Padding ?? 2;
                }
                else
                {
                    if (_image != null)
                    {
                        _image.Source = null;
                        _imageContainer.IsVisible = false;
                    }
                }
            }

            /// <summary>
            /// The click overlay is added after the label and image, so it sits on top of them in
            /// the grid and receives the taps the cell itself ignores.
            /// </summary>
            private void BindCellClick()
            {
                if (BoundCellData.CanClick)
                {
                    if (_cellClick == null)
                    {
                        _cellClick = new MiriTroGesturesContentView();
                        _cellClick.SetSinglePressed(OnCellSinglePressed);
                        Children.Add(_cellClick);
                    }

                    if (!_cellClick.IsVisible)
                        _cellClick.IsVisible = true;
                }
                else
                {
                    if (_cellClick != null)
                    {
                        _cellClick.IsVisible = false;
                    }
                }
            }

            /// <summary>
            /// Text changes are applied only while fully bound and while the cell is enabled; the
            /// write goes through CellValueData.SetValue, which converts the text and may mark the
            /// grid to save.
            /// </summary>
            private void OnEntryTextChanged(object sender, EventArgs e)
            {
                if (_entry == null)
                    return;

                if (_bindingState != BindingStates.Bounded)
                    return;

                if (!BoundCellData.IsEnabled)
                    return;

                BoundCellData.Value = _entry.Text;
            }

            /// <summary>
            /// The disposer returns false on repeated calls, so references are released only once;
            /// the entry handler is removed before the entry is released.
            /// </summary>
            public void Dispose()
            {
                if (!_disposer.Dispose(this))
                    return;

                Helpers.Release(ref _miriTroGridColumn);
                Helpers.Release(ref _gridTemplate);
                Helpers.Release(ref _button);
                Helpers.Release(ref _cellClick);
                Helpers.Release(ref _label);
                Helpers.Release(ref _imageContainer);
                Helpers.Release(ref _boundRowData);
                Helpers.Release(ref _image);
                if (_entry != null)
                {
                    _entry.TextChanged -= OnEntryTextChanged;
                    Helpers.Release(ref _entry);
                }
            }

            /// <summary>
            /// Returns null for button and label columns, non-accessible or masked columns, and
            /// interactive cells. Otherwise the trimmed formatted value, prefixed by the tooltip or
            /// formatted into it: tooltip "Price:" with "12.50" gives "Price: 12.50", and "Total
            /// {0} EUR" gives "Total 12.50 EUR".
            /// </summary>
            public string GetAcessibilityValue()
            {
                var columnType = MiriTroGridColumn.ColumnObjectType;
                if (columnType == ColumnObjectTypes.Button || columnType == ColumnObjectTypes.Label)
                {
                    return null;
                }

                if (!MiriTroGridColumn.Accessible)
                {
                    return null;
                }

                if (MiriTroGridColumn.IsPermissionMasked())
                {
                    return null;
                }

                if (_button != null || _entry != null)
                {
                    return null;
                }

                var value = BoundCellData?.ValueFormatted?.Trim();
                var tooltip = MiriTroGridColumn.ToolTipText;
                if (!_isTitleItem && !string.IsNullOrWhiteSpace(tooltip) && !string.IsNullOrWhiteSpace(value))
                {
                    if (!tooltip.Contains("{0}"))
                        value = tooltip + " " + value;
                    else
                        value = string.Format(MiriTroGridColumn.ToolTipText, value);
                }

                return value;
            }

            public void SetupViewOrder(IViewOrderCollection viewOrderCollection)
            {
                // Registers the cell's focusable controls in order, entry before button.
                viewOrderCollection.Add(_entry, _button);
            }
        }

        /// <summary>
        /// Save status that also depends on the grid having loaded data.
        /// </summary>
        private class GridSaveStatus : MiriTroObjectSaveStatus
        {
            private MiriTroGrid _grid;

            public GridSaveStatus(MiriTroGrid grid)
                : base(grid)
            {
                _grid = grid;
            }

            public override bool IsMarkToSave()
            {
                // With no data loaded the grid is never reported as marked to save.
                return _grid.Data != null && base.IsMarkToSave();
            }

            /// <summary>
            /// Clears every CellValueData's Modified flag before clearing the base mark, so the
            /// next GeneratePayloadData sends only later edits. Nothing happens when not marked.
            /// </summary>
            public override void ClearMarkToSave()
            {
                if (!IsMarkToSave())
                {
                    return;
                }

                foreach (var rowData in _grid.Data)
                {
                    foreach (var cellValueData in rowData.Cells.OfType<CellValueData>())
                    {
                        cellValueData.ClearModified();
                    }
                }

                base.ClearMarkToSave();
            }

            protected override void OnDisposed()
            {
                Helpers.Release(ref _grid);
                base.OnDisposed();
            }
        }

        /// <summary>
        /// Maps one template onto a payload: for each template column, data-only column and context
        /// menu item it records the payload column index holding its value, or -1 when absent.
        /// </summary>
        private class GridTemplateLoader
        {
            /// <summary>
            /// Built from the row format column's title; used for every row when there is no
            /// per-row format column, and as the base style when there is.
            /// </summary>
            private readonly ExtendedFormat _staticRowFormat;

            public int RowIDColumnIndex { get; private set; }

            public int[] ColumnsIndicesMapping { get; private set; }
            public int[] DataOnlyColumnsIndicesMapping { get; private set; }
            public int[] ContextMenuItemIndicesMapping { get; private set; }

            public int RowFormatColumnIndex { get; private set; }

            public MiriTroGridTemplate GridTemplate { get; private set; }

            public GridTemplateLoader(MiriTroGridTemplate gridTemplate, JToken payloadData)
            {
                GridTemplate = gridTemplate;

                // Payload column names, whose positions match the positions of values in each row
                // array.
                var payloadColumns = payloadData["Columns"] as JArray;

                // -1 when the template has no id column or the payload lacks it; PayloadProcessor
                // throws in that case for the main template.
                RowIDColumnIndex = GetRowColumnIndex(payloadColumns, gridTemplate.IDColumn);

                ColumnsIndicesMapping = CreateColumnMapping(gridTemplate, payloadColumns);
                DataOnlyColumnsIndicesMapping = CreateDataOnlyColumnMapping(gridTemplate, payloadColumns);
                ContextMenuItemIndicesMapping = CreateContextMenuItemsMapping(gridTemplate, payloadColumns);

                RowFormatColumnIndex = GetRowColumnIndex(payloadColumns, GridTemplate.RowFormatColumn?.MiriTroObjectMembers.Name);
                if (!string.IsNullOrWhiteSpace(GridTemplate.RowFormatColumn?.Title))
                {
                    _staticRowFormat = new ExtendedFormat(GridTemplate.RowFormatColumn?.Title);
                }
            }

            /// <summary>
            /// First tries to parse the id cell text as a DataID; when that yields null, builds one
            /// from the template's table name and the cell read as an int.
            /// </summary>
            public DataID GetDataID(JArray payloadRow)
            {
                return DataID.Parse(payloadRow[RowIDColumnIndex].ToString()) ??
                    new DataID(GridTemplate.TableName, payloadRow[RowIDColumnIndex].Value<int>());
            }

            /// <summary>
            /// Returns the first payload column whose name matches exactly, or -1 when the name is
            /// blank or not present.
            /// </summary>
            private int GetRowColumnIndex(JArray payloadColumns, string columnName)
            {
                if (!string.IsNullOrWhiteSpace(columnName))
                {
                    for (var colIndex = 0; colIndex < payloadColumns.Count; colIndex++)
                    {
                        if ((payloadColumns[colIndex] as JValue).Value<string>() == columnName)
                        {
                            return colIndex;
                        }
                    }
                }

                return -1;
            }

            private int[] CreateColumnMapping(MiriTroGridTemplate gridTemplate, JArray payloadColumns)
            {
                return CreateIndexMapping(gridTemplate.Columns, payloadColumns);
            }

            private int[] CreateDataOnlyColumnMapping(MiriTroGridTemplate gridTemplate, JArray payloadColumns)
            {
                return CreateIndexMapping(gridTemplate.DataOnlyColumns, payloadColumns);
            }

            private int[] CreateContextMenuItemsMapping(MiriTroGridTemplate gridTemplate, JArray payloadColumns)
            {
                return CreateIndexMapping(gridTemplate.ContextMenuItems, payloadColumns);
            }

            /// <summary>
            /// For each template object, stores the index of the first payload column with the same
            /// name, else -1. Example: objects [Name, Qty] against columns ["ID","Qty","Name"] give
            /// [2, 1].
            /// </summary>
            private int[] CreateIndexMapping(IReadOnlyList<IMiriTroObject> objects, JArray payloadColumns)
            {
                var mapping = new int[objects.Count];
                for (var colIndex = 0; colIndex < objects.Count; colIndex++)
                {
                    var mappingIndex = -1;
                    for (var payloadIndex = 0; payloadIndex < payloadColumns.Count; payloadIndex++)
                    {
                        var payloadColumnName = (payloadColumns[payloadIndex] as JValue).Value<string>();
                        if (objects[colIndex].MiriTroObjectMembers.Name == payloadColumnName)
                        {
                            mappingIndex = payloadIndex;
                            break;
                        }
                    }

                    mapping[colIndex] = mappingIndex;
                }

                return mapping;
            }

            /// <summary>
            /// Copies divider style, context color and style from the resolved format; rows without
            /// a format keep their defaults.
            /// </summary>
            public void ApplyRowFormat(MiriTroCollectionViewRowData rowData, JArray payloadRow)
            {
                var rowFormat = ParseRowFormat(payloadRow);
                if (rowFormat != null)
                {
                    rowData.DividerStyle = rowFormat.DividerStyle;
                    rowData.ContextColor = rowFormat.ContextColor;
                    rowData.Style = rowFormat.Style;
                }
            }

            /// <summary>
            /// A per-row format column wins: its cell text is parsed with the static format's style
            /// as a base. Otherwise the static format is used, which may be null.
            /// </summary>
            private ExtendedFormat ParseRowFormat(JArray payloadRow)
            {
                if (payloadRow == null)
                    return null;

                var rowFormat = _staticRowFormat;
                if (RowFormatColumnIndex != -1)
                {
                    rowFormat = new ExtendedFormat(payloadRow[RowFormatColumnIndex].Value<string>(), _staticRowFormat?.Style);
                }

                return rowFormat;
            }
        }

        /// <summary>
        /// Does all parsing in its constructor and exposes the outcome as PayloadResult: header
        /// row, counts and Items in display order.
        /// </summary>
        private class PayloadProcessor
        {
            private readonly MiriTroGrid _grid;

            private readonly GridTemplateLoader _mainTemplateLoader;
            private readonly GridTemplateLoader _groupingTemplateLoader;

            /// <summary>
            /// The group that following main rows join; replaced each time the grouping cells
            /// change.
            /// </summary>
            private GroupingRowData _currentGroupingRowData;
            public PayloadResult PayloadResult { get; set; }

            public PayloadProcessor(MiriTroGrid grid, JToken payloadData)
            {
                _grid = grid;

                // The header is built before the rows check, so a header appears even when the
                // payload has no rows.
                var headerRowData = GetHeaderRowData(payloadData);
                // TotalRowCount and GridOffset default to 0 when absent; RefreshGridRowItemID
                // stays null.
                PayloadResult = new PayloadResult(headerRowData,
                    payloadData["TotalRowCount"]?.Value<int>() ?? 0,
                    payloadData["GridOffset"]?.Value<int>() ?? 0,
                    payloadData["RefreshGridRowItemID"]?.Value<int>());

                // Missing or empty Rows leaves Items empty and creates no template loaders.
                if (!(payloadData["Rows"] is JArray payloadRows) || !payloadRows.Any())
                {
                    return;
                }

                _mainTemplateLoader = new GridTemplateLoader(_grid._mainTemplate, payloadData);
                // Rows cannot be identified without the id column, so the whole payload is
                // rejected.
                if (_mainTemplateLoader.RowIDColumnIndex == -1)
                {
                    throw new Exception($"Missing '{_grid._mainTemplate.IDColumn}' column in custom select statement");
                }

                if (_grid._groupingTemplate != null)
                {
                    _groupingTemplateLoader = new GridTemplateLoader(_grid._groupingTemplate, payloadData);
                }

                // Rows are handled in payload order; grouping is checked before the row so a new
                // group row precedes its first child.
                foreach (var payloadRow in payloadData.Value<JArray>("Rows").Cast<JArray>().Where(i => i != null))
                {
                    EvaluateGrouping(payloadRow);
                    ProcessPayloadRow(payloadRow);
                }
            }

            /// <summary>
            /// A header row is built only when the payload has a Header section, a header template
            /// exists and the section holds exactly one row. The section carries its own Columns
            /// list, so its own loader is used.
            /// </summary>
            private HeaderRowData GetHeaderRowData(JToken payloadData)
            {
                var payloadHeader = payloadData["Header"];
                if (payloadHeader == null || _grid._headerTemplate == null || payloadHeader["Rows"]?.Count() != 1)
                    return null;

                var headerLoader = new GridTemplateLoader(_grid._headerTemplate, payloadHeader);

                var retVal = new HeaderRowData();
                PopulateRowData(headerLoader, payloadHeader["Rows"][0] as JArray, retVal);
                return retVal;
            }

            /// <summary>
            /// Builds a candidate group row from the current payload row and compares its cells
            /// with the current group. Equal cells mean the row joins that group; otherwise a new
            /// group row is emitted. Groups therefore depend on the payload being sorted: group
            /// values A, A, B, A produce three groups A, B, A.
            /// </summary>
            private void EvaluateGrouping(JArray payloadRow)
            {
                if (_groupingTemplateLoader == null)
                    return;

                var newRowData = new GroupingRowData
                {
                    ItemID = _groupingTemplateLoader.GetDataID(payloadRow)
                };

                PopulateRowData(_groupingTemplateLoader, payloadRow, newRowData);

                if (AreRowDataEquals(_currentGroupingRowData, newRowData))
                {
                    return;
                }

                _groupingTemplateLoader.ApplyRowFormat(newRowData, payloadRow);
                PayloadResult.Items.Add(newRowData);

                // When a new group begins, the previous group's last child is flagged to show the
                // group footer.
                if (_groupingTemplateLoader.GridTemplate.ShowGroupFooter && _currentGroupingRowData != null)
                    _currentGroupingRowData.ChildItems.Last().ShowGroupFooter = true;

                _currentGroupingRowData = newRowData;
            }

            /// <summary>
            /// Each main row goes into the flat Items list and, when grouped, also into the current
            /// group's ChildItems.
            /// </summary>
            private void ProcessPayloadRow(JArray payloadRow)
            {
                var mainRowData = new MainRowData
                {
                    ItemID = _mainTemplateLoader.GetDataID(payloadRow)
                };

                PopulateRowData(_mainTemplateLoader, payloadRow, mainRowData);

                _mainTemplateLoader.ApplyRowFormat(mainRowData, payloadRow);
                PayloadResult.Items.Add(mainRowData);

                if (_currentGroupingRowData != null)
                    _currentGroupingRowData.ChildItems.Add(mainRowData);
            }

            /// <summary>
            /// Cells, data-only cells and context menu items are filled in that order for every row
            /// kind.
            /// </summary>
            private void PopulateRowData(GridTemplateLoader gridTemplateLoader, JArray payloadRow, RowData rowData)
            {
                PopulateCells(gridTemplateLoader, payloadRow, rowData);
                PopulateDataOnlyCells(gridTemplateLoader, payloadRow, rowData);
                PopulateContextMenuItems(gridTemplateLoader, payloadRow, rowData);
            }

            private void PopulateCells(GridTemplateLoader gridTemplateLoader, JArray payloadRow, IRowData rowData)
            {
                for (var colIndex = 0; colIndex < gridTemplateLoader.GridTemplate.Columns.Count; colIndex++)
                {
                    rowData.AddCellData(_grid.CreateCellData(gridTemplateLoader.GridTemplate,
                                                             colIndex,
                                                             GetCellValue(gridTemplateLoader, payloadRow, colIndex)));
                }
            }

            private void PopulateDataOnlyCells(GridTemplateLoader gridTemplateLoader, JArray payloadRow, IRowData rowData)
            {
                for (var colIndex = 0; colIndex < gridTemplateLoader.GridTemplate.DataOnlyColumns.Count; colIndex++)
                {
                    rowData.AddDataOnlyCellData(_grid.CreateDataOnlyCellData(gridTemplateLoader.GridTemplate,
                                                                             colIndex,
                                                                             GetDataOnlyCellValue(gridTemplateLoader, payloadRow, colIndex)));
                }
            }

            /// <summary>
            /// A menu item gets a per-row entry only when the payload has a non-null value for it;
            /// otherwise the row falls back to the template item.
            /// </summary>
            private void PopulateContextMenuItems(GridTemplateLoader gridTemplateLoader, JArray payloadRow, IRowData rowData)
            {
                for (var contextMenuItemIndex = 0; contextMenuItemIndex < gridTemplateLoader.GridTemplate.ContextMenuItems.Count; contextMenuItemIndex++)
                {
                    var value = GetContextMenuItemValue(gridTemplateLoader, payloadRow, contextMenuItemIndex);
                    if (value != null)
                    {
                        rowData.AddContextMenuItem(new RowContextMenuItem(gridTemplateLoader.GridTemplate,
                                                                          contextMenuItemIndex,
                                                                          value));
                    }
                }
            }

            private object GetCellValue(GridTemplateLoader gridTemplateLoader, JArray payloadRow, int colIndex)
            {
                return GetCellValue(gridTemplateLoader.GridTemplate.Columns, gridTemplateLoader.ColumnsIndicesMapping, payloadRow, colIndex);
            }

            private object GetDataOnlyCellValue(GridTemplateLoader gridTemplateLoader, JArray payloadRow, int colIndex)
            {
                return GetCellValue(gridTemplateLoader.GridTemplate.DataOnlyColumns, gridTemplateLoader.DataOnlyColumnsIndicesMapping, payloadRow, colIndex);
            }

            private object GetContextMenuItemValue(GridTemplateLoader gridTemplateLoader, JArray payloadRow, int contextMenuItemIndex)
            {
                return GetRowMappingValue(gridTemplateLoader.ContextMenuItemIndicesMapping, payloadRow, contextMenuItemIndex);
            }

            /// <summary>
            /// Image columns may carry base64 text, which is decoded to a byte array here; every
            /// other value is passed on as read.
            /// </summary>
            private object GetCellValue(IReadOnlyList<MiriTroGridColumn> columns, int[] columnMapping, JArray payloadRow, int colIndex)
            {
                var miriTroGridColumn = columns[colIndex];
                var value = GetRowMappingValue(columnMapping, payloadRow, colIndex);

                if (miriTroGridColumn.ColumnObjectType == ColumnObjectTypes.Image && value != null && value is string)
                {
                    value = Convert.FromBase64String(value.ToString());
                }

                return value;
            }

            /// <summary>
            /// Unmapped indices yield null; mapped ones yield the raw JValue value, for example a
            /// long for a JSON integer, left for the cell to convert.
            /// </summary>
            private object GetRowMappingValue(int[] mapping, JArray payloadRow, int index)
            {
                object retVal = null;
                if (mapping[index] != -1)
                {
                    retVal = (payloadRow[mapping[index]] as JValue).Value;
                }

                return retVal;
            }

            /// <summary>
            /// A null previous group always counts as different, so the first row starts a group;
            /// otherwise visible cell values are compared pairwise.
            /// </summary>
            private bool AreRowDataEquals(RowData lastRowData, RowData newRowData)
            {
                if (lastRowData == null)
                    return false;

                for (int colIndex = 0; colIndex < lastRowData.Cells.Count; colIndex++)
                {
                    if (!Equals(lastRowData.Cells[colIndex].Value, newRowData.Cells[colIndex].Value))
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Header rows use tighter vertical padding than the RowData default and the theme's header
        /// background.
        /// </summary>
        private class HeaderRowData : RowData
        {
            public HeaderRowData()
            {
                Style.Padding = new Thickness(0, 5);
                Style.BackColor = ThemeManager.Current.HeaderBackgroundColor;
            }
        }

        /// <summary>
        /// Static, non-editable row view with no menu items of its own; it reserves menu icon space
        /// whenever the main or grouping template has a visible menu item, so header columns line
        /// up with the rows below.
        /// </summary>
        private class HeaderRowView : MainRowView
        {
            private MiriTroGridTemplate _gridTemplate;

            protected override MiriTroContextMenuItemCollection ContextMenuItems => null;

            public HeaderRowView(MiriTroGridTemplate gridTemplate, HeaderRowData headerRowData)
                : base(gridTemplate, headerRowData)
            {
                _gridTemplate = gridTemplate;
            }

            public override ContextMenuIconAvailability GetContextMenuIconAvailability()
            {
                if (_gridTemplate?.Grid?._mainTemplate?.ContextMenuItems?.HasAnyVisible() == true)
                    return ContextMenuIconAvailability.Reserved;
                if (_gridTemplate?.Grid?._groupingTemplate?.ContextMenuItems?.HasAnyVisible() == true)
                    return ContextMenuIconAvailability.Reserved;

                return ContextMenuIconAvailability.None;
            }

            protected override void OnDisposed()
            {
                Helpers.Release(ref _gridTemplate);
                base.OnDisposed();
            }
        }

        /// <summary>
        /// Title row that hides Label columns and empty cells; ShouldDisplayCell drives both its
        /// layout and its height calculation.
        /// </summary>
        private class TitleRowData : HeaderRowData
        {
            public MiriTroGridTemplate GridTemplate { get; private set; }

            public TitleRowData(MiriTroGridTemplate gridTemplate)
            {
                GridTemplate = gridTemplate;
            }

            public override bool ShouldDisplayCell(int columnIndex)
            {
                if (GridTemplate.Columns[columnIndex].ColumnObjectType == ColumnObjectTypes.Label)
                {
                    return false;
                }

                return !Cells[columnIndex].IsEmpty();
            }
        }

        private class TitleRowView : MainRowView
        {
            public TitleRowView(MiriTroGridTemplate gridTemplate, TitleRowData titleRowData)
                : base(gridTemplate, titleRowData)
            {
            }
        }

        /// <summary>
        /// Group header row that enumerates its child rows; equality needs equal row data and equal
        /// children in the same order.
        /// </summary>
        private class GroupingRowData : RowData, IMiriTroCollectionViewGroupingRowData
        {
            public List<MiriTroCollectionViewRowData> ChildItems { get; private set; } = new List<MiriTroCollectionViewRowData>();

            public GroupingRowData()
            {
            }

            public IEnumerator<MiriTroCollectionViewRowData> GetEnumerator()
            {
                return ChildItems.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return ChildItems.GetEnumerator();
            }

            public override bool Equals(object obj)
            {
                if (!base.Equals(obj))
                    return false;

                if (!(obj is GroupingRowData groupingRowData))
                    return false;

                if (ChildItems.Count != groupingRowData.ChildItems.Count)
                    return false;

                for (var i = 0; i < ChildItems.Count; i++)
                {
                    if (!ChildItems[i].Equals(groupingRowData.ChildItems[i]))
                        return false;
                }

                return true;
            }
        }

        private class MainRowData : RowData
        {
            public MainRowData()
            {
            }
        }

        /// <summary>
        /// Row view laid out once in its constructor; later rebinds only store the row and reset
        /// the height of dynamic rows.
        /// </summary>
        private class MainRowView : RowView
        {
            private MiriTroGridTemplate _gridTemplate;
            private IGridItem[] _gridItems;
            private RowData _boundRowData;

            public bool HasDynamicRowHeight { get; private set; }

            protected override MiriTroContextMenuItemCollection ContextMenuItems => _gridTemplate?.ContextMenuItems;

            /// <summary>
            /// Editable rows bound later through the binding context, with no static data.
            /// </summary>
            public MainRowView(MiriTroGridTemplate gridTemplate, Type boundRowDataType)
                : this(gridTemplate, null, allowEdit: true, boundRowDataType: boundRowDataType)
            {
            }

            /// <summary>
            /// Used by header and title rows; the static row's type becomes the bound type, so
            /// staticRowData must not be null.
            /// </summary>
            protected MainRowView(MiriTroGridTemplate gridTemplate, RowData staticRowData)
                : this(gridTemplate, staticRowData, false, staticRowData.GetType())
            {
            }

            protected MainRowView(MiriTroGridTemplate gridTemplate, RowData staticRowData, bool allowEdit, Type boundRowDataType) : base(boundRowDataType)
            {
                _gridTemplate = gridTemplate;

                HorizontalOptions = LayoutOptions.Fill;
                RowSpacing = 0;
                ColumnSpacing = 0;

                InputTransparent = true;
                CascadeInputTransparent = false;

                // Must run before layout, because new row definitions are Auto or Star depending
                // on HasDynamicRowHeight.
                InitRowHeight(staticRowData as TitleRowData);

                _gridItems = RowLayoutEngine.Layout(this, staticRowData, _gridTemplate, allowEdit);
            }

            /// <summary>
            /// Title rows always size to content; other rows follow the template's IsAutoRowHeight.
            /// Fixed rows get their HeightRequest from CalcRowHeight.
            /// </summary>
            private void InitRowHeight(TitleRowData titleRowData)
            {
                if (titleRowData != null)
                {
                    HasDynamicRowHeight = true;
                }
                else
                {
                    HasDynamicRowHeight = _gridTemplate.IsAutoRowHeight;
                }

                if (!HasDynamicRowHeight)
                    HeightRequest = CalcRowHeight(titleRowData);
            }

            protected override void OnBindingContextChanged()
            {
                // Contexts that are not bindable to this view are ignored entirely, including the
                // base handling.
                if (!IsBindable(BindingContext))
                    return;

                base.OnBindingContextChanged();

                OnBoundRowDataChanged(BindingContext as RowData);
            }

            private void OnBoundRowDataChanged(RowData boundRowData)
            {
                if (IsDisposed)
                    return;

                if (ReferenceEquals(_boundRowData, boundRowData))
                    return;

                _boundRowData = boundRowData;

                if (HasDynamicRowHeight)
                    HeightRequest = -1;
            }

            /// <summary>
            /// Sums cell heights down each column definition and keeps the largest sum. RowSkip
            /// adds that many extra cell heights. Example: definition 0 with two 20-high cells and
            /// definition 1 with one 30-high cell and RowSkip 1 give 40 and 60, so 60.
            /// </summary>
            private int CalcRowHeight(TitleRowData titleRowData)
            {
                if (ServerFeaturesManager.GRID_FEATURES_2.Supports())
                {
                    // With this server feature a non-zero MinRowHeight replaces the calculation
                    // for non-title rows.
                    if (titleRowData == null && _gridTemplate.MinRowHeight != 0)
                    {
                        return _gridTemplate.MinRowHeight;
                    }
                }

                var rowHeight = 0.0;
                var maxRowHeight = 0.0;
                var bottomSpacing = 0.0;

                int lastColDefIndex = -1;
                for (var colIndex = 0; colIndex < _gridTemplate.Columns.Count; colIndex++)
                {
                    // Columns with definition index -1 stay in the current column definition and
                    // stack below the previous cell.
                    if (_gridTemplate.Columns[colIndex].ColumnDefinitionIndex != -1 && _gridTemplate.Columns[colIndex].ColumnDefinitionIndex != lastColDefIndex)
                    {
                        lastColDefIndex = _gridTemplate.Columns[colIndex].ColumnDefinitionIndex;
                        maxRowHeight = Math.Max(maxRowHeight, rowHeight);

                        rowHeight = 0;
                        bottomSpacing = 0;
                    }

                    var heightValue = _gridTemplate.Columns[colIndex].CalcDefaultHeight();
                    if (titleRowData != null)
                    {
                        if (titleRowData.ShouldDisplayCell(colIndex))
                        {
                            rowHeight += heightValue + bottomSpacing + (_gridTemplate.Columns[colIndex].RowSkip * heightValue);
                            bottomSpacing = 0;
                        }
                        else
                        {
                            // Hidden title cells only add their height if a displayed cell follows
                            // within the same column definition; trailing hidden cells add
                            // nothing.
                            bottomSpacing += heightValue;
                        }
                    }
                    else
                    {
                        rowHeight += heightValue + (_gridTemplate.Columns[colIndex].RowSkip * heightValue);
                    }
                }

                maxRowHeight = Math.Max(maxRowHeight, rowHeight);
                // Fractional totals round up, so 40.2 becomes 41; no height gives 0.
                return maxRowHeight > 0 ? (int)Math.Ceiling(maxRowHeight) : 0;
            }

            protected override void OnDisposed()
            {
                Helpers.ReleaseAll(ref _gridItems);
                Helpers.Release(ref _gridTemplate);
                base.OnDisposed();
            }

            public override string GetAccessibilityName()
            {
                return _gridTemplate?.ToolTipText;
            }

            public override string GetAccessibilityValues()
            {
                return GenerateAcessibilityValues(Children);
            }

            public override void SetupViewOrder(IViewOrderCollection viewOrder)
            {
                SetupChildrenViewOrder(this, viewOrder);
            }
        }

        /// <summary>
        /// Holds several consecutive cells in one layout slot, side by side for ColMerge or stacked
        /// for RowMerge. Count starts at the merge count and drops with each added view;
        /// RowLayoutEngine closes the panel once Count goes below zero, after merge count plus one
        /// views. ColMerge 2 therefore holds three views at positions 1 to 3.
        /// </summary>
        private class MergePanel : ContentView, IGridItem
        {
            private MiriTroGridTemplate _gridTemplate;
            private MiriTroGridColumn _miriTroGridColumn;

            private Xamarin.Forms.Grid _layout;

            private readonly int _columnIndex;
            private readonly StackOrientation _stackOrientation;

            private readonly Disposer _disposer = new Disposer();

            public int Count { get; private set; }

            /// <summary>
            /// Position 0 is a leading Auto slot left empty, so views start at 1.
            /// </summary>
            private int _positionIndex = 1;

            public MergePanel(MiriTroGridTemplate gridTemplate, int columnIndex, StackOrientation orientation)
            {
                _gridTemplate = gridTemplate;
                _miriTroGridColumn = _gridTemplate.Columns[columnIndex];
                _columnIndex = columnIndex;
                _stackOrientation = orientation;

                InputTransparent = true;
                CascadeInputTransparent = false;

                _layout = new Xamarin.Forms.Grid
                {
                    InputTransparent = true,
                    CascadeInputTransparent = false,
                    BackgroundColor = Color.Transparent,
                    RowSpacing = 0,
                    ColumnSpacing = 0
                };

                if (orientation == StackOrientation.Horizontal)
                {
                    // Horizontal panels get a leading Auto slot, Count + 1 Auto slots for views
                    // and a trailing Star slot that takes leftover space.
                    Count = _miriTroGridColumn.ColMerge;
                    
                    _layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    for (int i = 0; i < Count + 1; i++)
                    {
                        _layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    }
                    _layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                    // An end-aligned column pushes the whole panel to the end of its slot.
                    if (_miriTroGridColumn.Alignments.Horizontal == TextAlignment.End)
                        HorizontalOptions = LayoutOptions.End;
                }
                else
                {
                    Count = _miriTroGridColumn.RowMerge;

                    _layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    for (int i = 0; i < Count + 1; i++)
                    {
                        _layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    }
                    _layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                }

                Content = _layout;
            }

            public void AddView(View view)
            {
                if (_stackOrientation == StackOrientation.Horizontal)
                {
                    // Cells that are not AutoStretch size their slot by the column's own sizing;
                    // AutoStretch cells keep the Auto slot.
                    if (view is CellView cellView
                        && cellView.MiriTroGridColumn.MiriTroObjectMembers.HorizontalSizing !=
                            HorizontalSizings.AutoStretch)
                    {
                        _layout.ColumnDefinitions[_positionIndex].Width =
                            RowLayoutEngine.GetLayoutHorizontalDimensionWidth(cellView.MiriTroGridColumn);
                    }

                    Xamarin.Forms.Grid.SetColumn(view, _positionIndex);
                }
                else
                {
                    Xamarin.Forms.Grid.SetRow(view, _positionIndex);
                }

                _layout.Children.Add(view);
                Count--;
                _positionIndex++;
            }

            /// <summary>
            /// Applies the style of the column that opened the panel, taken from the newly bound
            /// row.
            /// </summary>
            protected override void OnBindingContextChanged()
            {
                base.OnBindingContextChanged();

                if (_disposer.IsDisposed)
                    return;

                (BindingContext as RowData)?.Cells[_columnIndex]?.Style?.ApplyViewStyle(this);
            }

            public string GetAcessibilityValue()
            {
                return GenerateAcessibilityValues(_layout.Children);
            }

            public void SetupViewOrder(IViewOrderCollection viewOrder)
            {
                SetupChildrenViewOrder(_layout, viewOrder);
            }

            public void Dispose()
            {
                if (!_disposer.Dispose(this))
                    return;

                Helpers.Release(ref _gridTemplate);
                Helpers.Release(ref _miriTroGridColumn);
                Helpers.Release(ref _layout);
            }
        }

        /// <summary>
        /// Per-row value for a template context menu item. Object and entity members delegate to
        /// the template item; the displayed text is the row's formatted value, or the template text
        /// when that is blank.
        /// </summary>
        private class RowContextMenuItem : ExtendedFormat, IMiriTroContextMenuItem
        {
            private MiriTroGridTemplate _gridTemplate;

            public MiriTroGridTemplate GridTemplate => _gridTemplate;

            /// <summary>
            /// Looked up by index in the template on each access.
            /// </summary>
            public MiriTroContextMenuItem ContextMenuItem => GridTemplate.ContextMenuItems[ContextMenuItemIndex];

            public int ContextMenuItemIndex { get; set; }

            MiriTroObjectMembers IMiriTroObject.MiriTroObjectMembers { get => ContextMenuItem.MiriTroObjectMembers; set => ContextMenuItem.MiriTroObjectMembers = value; }
            IMiriTroObjectSaveStatus IMiriTroObject.SaveStatus => ContextMenuItem.SaveStatus;
            IMiriTroForm IMiriTroEntity.MiriTroForm => ContextMenuItem.MiriTroForm;
            IMiriTroPanel IMiriTroEntity.MiriTroPanel => ContextMenuItem.MiriTroPanel;
            IMiriTroObject IMiriTroEntity.MiriTroObject => ContextMenuItem.MiriTroObject;

            string IMiriTroContextMenuItem.Text => string.IsNullOrWhiteSpace(ValueFormatted) ? ContextMenuItem.Text : ValueFormatted;

            public RowContextMenuItem(MiriTroGridTemplate gridTemplate, int contextMenuItemIndex, object value)
                : base(value)
            {
                _gridTemplate = gridTemplate;
                ContextMenuItemIndex = contextMenuItemIndex;
            }

            /// <summary>
            /// Two items are equal when they point to the same template index and their formats are
            /// equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is RowContextMenuItem other))
                    return false;

                if (ContextMenuItemIndex != other.ContextMenuItemIndex)
                    return false;

                return base.Equals(obj);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(ContextMenuItemIndex, base.GetHashCode());
            }

            void IMiriTroObject.ConsumeData(ConsumeDataContext context, JToken payloadData)
            {
                ContextMenuItem.ConsumeData(context, payloadData);
            }

            JObject IMiriTroObject.GeneratePayloadData()
            {
                return ContextMenuItem.GeneratePayloadData();
            }

            void IMiriTroObject.SetUIProperty(ObjectPropertyTypes objectPropertyType, object value)
            {
                ContextMenuItem.SetUIProperty(objectPropertyType, value);
            }

            int? IMiriTroObject.CalcDefaultHeight()
            {
                return ContextMenuItem.CalcDefaultHeight();
            }

            void IMiriTroObject.OnPanelCreationFinished()
            {
                ContextMenuItem.OnPanelCreationFinished();
            }

            string IMiriTroObject.PreProcessPropertyValue(ObjectPropertyTypes objectPropertyType, string value)
            {
                return ((IMiriTroObject)ContextMenuItem).PreProcessPropertyValue(objectPropertyType, value);
            }

            void IMiriTroObject.OnPropertyChanged(ObjectPropertyTypes objectPropertyType)
            {
                ((IMiriTroObject)ContextMenuItem).OnPropertyChanged(objectPropertyType);
            }

            System.Threading.Tasks.Task IMiriTroContextMenuItem.PerformClickAsync(IMiriTroEntity sender)
            {
                return ContextMenuItem.PerformClickAsync(sender);
            }

            /// <summary>
            /// Visibility comes from the template item; a missing item counts as hidden.
            /// </summary>
            bool IMiriTroContextMenuItem.IsVisible => ContextMenuItem?.IsVisible == true;

            protected override void OnDispose()
            {
                Helpers.Release(ref _gridTemplate);
                base.OnDispose();
            }
        }

        /// <summary>
        /// Per-row menu items keyed by the template item's object id; the dictionary is created on
        /// the first add.
        /// </summary>
        private class RowContextMenuItemCollection
        {
            private Dictionary<int, RowContextMenuItem> _items;

            public void Add(RowContextMenuItem contextMenuItem)
            {
                if (_items == null)
                    _items = new Dictionary<int, RowContextMenuItem>();

                // A second item with the same object id replaces the first.
                _items[contextMenuItem.ContextMenuItem.MiriTroObjectMembers.ObjectId] = contextMenuItem;
            }

            /// <summary>
            /// Finds the row's item for a template item by object id; null when the row has none.
            /// </summary>
            public RowContextMenuItem Get(IMiriTroContextMenuItem contextMenuItem)
            {
                if (_items == null)
                    return null;

                _items.TryGetValue(contextMenuItem.MiriTroObjectMembers.ObjectId, out var item);
                return item;
            }

            /// <summary>
            /// Equal when both hold the same number of items and each key maps to an equal item;
            /// two empty collections are equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is RowContextMenuItemCollection other))
                    return false;

                if ((_items?.Count ?? 0) != (other?._items?.Count ?? 0))
                    return false;

                if ((_items?.Count ?? 0) == 0 && (other?._items?.Count ?? 0) == 0)
                    return true;

                foreach (var key in _items.Keys)
                {
                    if (!other._items.TryGetValue(key, out var otherItem))
                        return false;

                    if (!otherItem.Equals(_items[key]))
                        return false;
                }

                return true;
            }

            public override int GetHashCode()
            {
                var hashCode = new System.HashCode();
                foreach (var item in _items.Values)
                {
                    hashCode.Add(item.GetHashCode());
                }
                return hashCode.ToHashCode();
            }
        }

        /// <summary>
        /// Base for every row kind, holding visible cells, data-only cells and per-row menu items.
        /// Contents change only through the explicit IRowData members, so only code in this grid
        /// that casts to IRowData can add or replace cells.
        /// </summary>
        public abstract class RowData : MiriTroCollectionViewRowData, IRowData
        {
            private RowContextMenuItemCollection _rowContextMenuItems;

            public IReadOnlyList<MiriTroGridVisibleCellData> Cells { get; private set; }
            public IReadOnlyList<MiriTroGridDataOnlyCellData> DataOnlyCells { get; private set; }

            private readonly List<MiriTroGridVisibleCellData> _cells = new List<MiriTroGridVisibleCellData>();
            private readonly List<MiriTroGridDataOnlyCellData> _dataOnlyCells = new List<MiriTroGridDataOnlyCellData>();

            public RowData() : base()
            {
                // Read-only wrappers over the live lists, so cells added later show up through
                // them.
                Cells = _cells.AsReadOnly();
                DataOnlyCells = _dataOnlyCells.AsReadOnly();
                Style.Padding = new Thickness(0, 7.5);
            }

            void IRowData.AddCellData(MiriTroGridVisibleCellData cellData)
            {
                _cells.Add(cellData);
            }

            void IRowData.AddDataOnlyCellData(MiriTroGridDataOnlyCellData cellData)
            {
                _dataOnlyCells.Add(cellData);
            }

            /// <summary>
            /// Replaces an existing cell; the index must already be filled.
            /// </summary>
            void IRowData.SetCellData(int index, MiriTroGridVisibleCellData cellData)
            {
                _cells[index] = cellData;
            }

            /// <summary>
            /// Row equality needs base equality, the same number of visible cells, equal cells,
            /// equal data-only cells and equal menu items.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!base.Equals(obj))
                    return false;

                if (!(obj is RowData other))
                    return false;

                if (_cells.Count != other.Cells.Count)
                    return false;

                for (var i = 0; i < _cells.Count; i++)
                {
                    if (other.Cells[i]?.Equals(_cells[i]) == false)
                        return false;
                }

                for (var i = 0; i < _dataOnlyCells.Count; i++)
                {
                    if (other.DataOnlyCells[i]?.Equals(_dataOnlyCells[i]) == false)
                        return false;
                }

                // Menu items are compared only when this row has any.
                if (_rowContextMenuItems?.Equals(other?._rowContextMenuItems) == false)
                    return false;

                return true;
            }

            /// <summary>
            /// Title rows override this; every other row shows all its cells.
            /// </summary>
            public virtual bool ShouldDisplayCell(int columnIndex)
            {
                return true;
            }

            public override int GetHashCode()
            {
                var retVal = new System.HashCode();

                retVal.Add(base.GetHashCode());
                for (var columnIndex = 0; columnIndex < _cells.Count; columnIndex++)
                {
                    retVal.Add(_cells[columnIndex].GetHashCode());
                }

                for (var columnIndex = 0; columnIndex < _dataOnlyCells.Count; columnIndex++)
                {
                    retVal.Add(_dataOnlyCells[columnIndex].GetHashCode());
                }

                if (_rowContextMenuItems != null)
                {
                    retVal.Add(_rowContextMenuItems.GetHashCode());
                }

                return retVal.ToHashCode();
            }

            void IRowData.AddContextMenuItem(RowContextMenuItem contextMenuItem)
            {
                if (_rowContextMenuItems == null)
                    _rowContextMenuItems = new RowContextMenuItemCollection();

                _rowContextMenuItems.Add(contextMenuItem);
            }

            /// <summary>
            /// Uses the row's own item when it has one, returns null when that item is hidden so it
            /// is left out of the menu, and otherwise falls back to base handling.
            /// </summary>
            protected override IMiriTroContextMenuItem ResolveRowContextMenuItem(IMiriTroContextMenuItem miriTroContextMenuItem)
            {
                var rowContextMenuItem = _rowContextMenuItems?.Get(miriTroContextMenuItem);
                if (rowContextMenuItem == null)
                    return base.ResolveRowContextMenuItem(miriTroContextMenuItem);

                if (!rowContextMenuItem.IsVisible)
                    return null;

                return rowContextMenuItem;
            }
        }

        /// <summary>
        /// One-shot layout of a row view: adds one grid ColumnDefinition per template column
        /// definition, then walks the template columns in order. Each column advances the layout
        /// row by its RowSkip, creates a cell if displayed, then advances one more row; a change of
        /// column definition resets the row counters to 0.
        /// </summary>
        private class RowLayoutEngine
        {
            private readonly MiriTroGridTemplate _gridTemplate;
            private readonly MainRowView _rowView;
            private readonly RowData _staticRowData;
            private readonly bool _allowEdit;

            // Column being targeted
            private MiriTroGridColumn _miriTroGridColumn;
            private int _miriTroGridColumnIndex = -1;

            // This is the calculated row index
            private int _layoutRowIndex = 0;

            // This is the current column index, if set
            private int _layoutColIndex = -1;

            // This is the calculated row in the RowDefinitions
            private int _rowDefinitionIndex = 0;

            // Row/Column merge panels currently being populated
            private MergePanel _rowMergePanel;
            /// <summary>
            /// Horizontal merge panels still accepting cells, keyed by the layout row they occupy.
            /// </summary>
            private readonly Dictionary<int, MergePanel> _columnMergePanels = new Dictionary<int, MergePanel>();

            // Result of layout
            private List<IGridItem> _gridItems = new List<IGridItem>();

            private RowLayoutEngine(MainRowView rowView, RowData staticRowData, MiriTroGridTemplate gridTemplate, bool allowEdit)
            {
                _rowView = rowView;
                _gridTemplate = gridTemplate;
                _staticRowData = staticRowData;
                _allowEdit = allowEdit;
            }

            public static IGridItem[] Layout(MainRowView rowView, RowData staticRowData, MiriTroGridTemplate gridTemplate, bool allowEdit)
            {
                return new RowLayoutEngine(rowView, staticRowData, gridTemplate, allowEdit).Layout();
            }

            private IGridItem[] Layout()
            {
                foreach (var miriTroGridColumnDefinition in _gridTemplate.ColumnDefinitions)
                {
                    _rowView.ColumnDefinitions.Add(GetLayoutColumnDefinition(miriTroGridColumnDefinition));
                }

                while (SelectNextMiriTroGridColumn())
                {
                    ProcessMiriTroGridColumn();
                }

                return _gridItems.ToArray();
            }

            /// <summary>
            /// Moves to the next template column and returns false past the last. A new definition
            /// index moves layout to the top of that column; -1 keeps the current column.
            /// Definitions [0, 0, 1] put two cells in column 0, rows 0 and 1, and one in column 1,
            /// row 0.
            /// </summary>
            private bool SelectNextMiriTroGridColumn()
            {
                if (_miriTroGridColumnIndex + 1 >= _gridTemplate.Columns.Count)
                    return false;

                _miriTroGridColumn = _gridTemplate.Columns[++_miriTroGridColumnIndex];
                if (_miriTroGridColumn.ColumnDefinitionIndex != -1 && _miriTroGridColumn.ColumnDefinitionIndex != _layoutColIndex)
                {
                    _layoutColIndex = _miriTroGridColumn.ColumnDefinitionIndex;
                    _layoutRowIndex = 0;
                    _rowDefinitionIndex = 0;
                }
                return true;
            }

            private ColumnDefinition GetLayoutColumnDefinition(MiriTroGridColumnDefinition miriTroGridColumnDefinition)
            {
                return new ColumnDefinition
                {
                    Width = GetLayoutHorizontalDimensionWidth(miriTroGridColumnDefinition)
                };
            }

            /// <summary>
            /// Null or AutoStretch gives one star; AutoFixed gives Width stars, so Width 2 gets
            /// twice the space of Width 1; CustomFixed gives Width absolute units; any other sizing
            /// gives width 0.
            /// </summary>
            public static GridLength GetLayoutHorizontalDimensionWidth(IMiriTroGridHorizontalDimension horizontalDimension)
            {
                if (horizontalDimension == null)
                    return GridLength.Star;

                switch (horizontalDimension.HorizontalSizing)
                {
                    case HorizontalSizings.AutoStretch:
                        return GridLength.Star;

                    case HorizontalSizings.AutoFixed:
                        return new GridLength(horizontalDimension.Width, GridUnitType.Star);

                    case HorizontalSizings.CustomFixed:
                        return new GridLength(horizontalDimension.Width);

                    default:
                        return 0;
                }
            }

            /// <summary>
            /// The open horizontal merge panel on the current layout row, or null.
            /// </summary>
            private MergePanel GetColumnMergePanel()
            {
                if (!_columnMergePanels.TryGetValue(_layoutRowIndex, out var retVal))
                {
                    return null;
                }

                return retVal;
            }

            private void ProcessMiriTroGridColumn()
            {
                // Without static data every cell is created; title rows skip the cells they hide.
                bool ShouldCreateCell()
                {
                    return _staticRowData?.ShouldDisplayCell(_miriTroGridColumnIndex) != false;
                }

                // While a row merge panel is open it fills one row definition, so only the layout
                // row advances and the definition index stays put.
                void IncrementRow(int by)
                {
                    _layoutRowIndex += by;
                    if (_rowMergePanel == null)
                        _rowDefinitionIndex += by;
                }

                var cellHeight = _miriTroGridColumn.CalcDefaultHeight();

                // Hidden cells still advance the rows, so gaps they leave are kept.
                IncrementRow(_miriTroGridColumn.RowSkip);
                AddMissingLayoutRowDefinitions();

                if (ShouldCreateCell())
                    CreateCell(cellHeight);

                IncrementRow(1);
            }

            /// <summary>
            /// Opens a vertical panel for RowMerge and a horizontal panel for ColMerge before the
            /// cell is made; a horizontal panel goes inside an open vertical one. Cells of static
            /// rows and no-wrap columns get a fixed height; others get a minimum height so they can
            /// grow.
            /// </summary>
            private void CreateCell(int cellHeight)
            {
                bool ShouldStartRowMergePanel()
                {
                    return _miriTroGridColumn.RowMerge > 0;
                }

                void StartRowMergePanel()
                {
                    _rowMergePanel = new MergePanel(_gridTemplate, _miriTroGridColumnIndex, StackOrientation.Vertical);
                    _gridItems.Add(_rowMergePanel);
                    AddViewToContainer(_rowMergePanel);
                }

                bool ShouldStartColumnMergePanel()
                {
                    return _miriTroGridColumn.ColMerge > 0;
                }

                void StartColumnMergePanel()
                {
                    var columnMergePanel = new MergePanel(_gridTemplate, _miriTroGridColumnIndex, StackOrientation.Horizontal);
                    _gridItems.Add(columnMergePanel);
                    // Registering the panel under this layout row makes the cell created just
                    // below, and later cells on the same layout row, go into it.
                    _columnMergePanels[_layoutRowIndex] = columnMergePanel;

                    if (AddViewToRowMergePanel(columnMergePanel))
                        return;

                    AddViewToContainer(columnMergePanel);
                }

                if (ShouldStartRowMergePanel()) StartRowMergePanel();
                if (ShouldStartColumnMergePanel()) StartColumnMergePanel();

                var cellView = new CellView(_gridTemplate, _miriTroGridColumnIndex, _staticRowData != null, _allowEdit);
                _gridItems.Add(cellView);

                if (IsFixedCellHeight)
                    cellView.HeightRequest = cellHeight;
                else
                    cellView.MinimumHeightRequest = cellHeight;

                AddCellViewToContainer(cellView);
            }

            private bool IsFixedCellHeight => _staticRowData != null || _miriTroGridColumn.DisableWordWrap;

            /// <summary>
            /// A cell goes into an open horizontal panel first, then an open vertical panel, and
            /// otherwise straight into the row view.
            /// </summary>
            private void AddCellViewToContainer(CellView cellView)
            {
                if (AddCellViewToColumnMergePanel(cellView))
                    return;

                if (AddViewToRowMergePanel(cellView))
                    return;

                AddViewToContainer(cellView);
            }

            private bool AddCellViewToColumnMergePanel(CellView cellView)
            {
                var columnMergePanel = GetColumnMergePanel();

                if (columnMergePanel == null)
                    return false;

                columnMergePanel.AddView(cellView);

                // After ColMerge + 1 views the panel is closed so the next cell on that row is
                // placed normally.
                if (columnMergePanel.Count < 0)
                    _columnMergePanels.Remove(_layoutRowIndex);

                return true;
            }

            private bool AddViewToRowMergePanel(View view)
            {
                if (_rowMergePanel == null)
                    return false;

                _rowMergePanel.AddView(view);

                // After RowMerge + 1 views the vertical panel is closed and row definitions
                // advance again.
                if (_rowMergePanel.Count < 0)
                    _rowMergePanel = null;

                return true;
            }

            /// <summary>
            /// Places the view at the current column and row definition with spans of at least 1;
            /// row spans apply only to non-static rows, so title and header cells always take one
            /// row.
            /// </summary>
            private void AddViewToContainer(View view)
            {
                var columnSpan = Math.Max(_miriTroGridColumn.ColSpan, 1);
                var rowSpan = _staticRowData == null ? Math.Max(_miriTroGridColumn.RowSpan, 1) : 1;

                Xamarin.Forms.Grid.SetColumn(view, _layoutColIndex);
                Xamarin.Forms.Grid.SetColumnSpan(view, columnSpan);

                Xamarin.Forms.Grid.SetRow(view, _rowDefinitionIndex);
                Xamarin.Forms.Grid.SetRowSpan(view, rowSpan);

                _rowView.Children.Add(view);
            }

            /// <summary>
            /// Adds row definitions until the current index exists, but not while a vertical merge
            /// panel is open, because the panel already holds its row. Dynamic rows use Auto
            /// heights; fixed rows use Star heights that share the fixed HeightRequest.
            /// </summary>
            private void AddMissingLayoutRowDefinitions()
            {
                bool IsMissingLayoutRowDefinition()
                {
                    return _rowMergePanel == null && _rowDefinitionIndex > _rowView.RowDefinitions.Count - 1;
                }
                void AddLayoutRowDefinition()
                {
                    var rowDefinition = new RowDefinition();

                    if (_rowView.HasDynamicRowHeight)
                    {
                        rowDefinition.Height = GridLength.Auto;
                    }
                    else
                    {
                        rowDefinition.Height = GridLength.Star;
                    }

                    _rowView.RowDefinitions.Add(rowDefinition);
                }

                while (IsMissingLayoutRowDefinition()) AddLayoutRowDefinition();
            }
        }

        /// <summary>
        /// Every view made by the layout engine; it supplies accessibility text and focus order for
        /// its controls.
        /// </summary>
        private interface IGridItem : IDisposable
        {
            string GetAcessibilityValue();
            void SetupViewOrder(IViewOrderCollection viewOrder);
        }

        /// <summary>
        /// Write access to row contents, implemented explicitly by RowData so callers must cast to
        /// change cells or menu items.
        /// </summary>
        private interface IRowData
        {
            void AddCellData(MiriTroGridVisibleCellData cellData);
            void AddDataOnlyCellData(MiriTroGridDataOnlyCellData cellData);
            void SetCellData(int index, MiriTroGridVisibleCellData cellData);
            void AddContextMenuItem(RowContextMenuItem contextMenuItem);
        }
    }
}

/*
 * Shows server-supplied rows in a Xamarin.Forms CollectionView inside a three-row grid, with an
 * optional title or header above it, pull-to-refresh, tap and long-press actions, and paging that
 * loads more rows as the user nears the end. A payload comes in through ConsumeData, a derived
 * class turns it into a PayloadResult, and ConsumePayload merges that into the Data collection
 * under a lock. RefreshGrid then points the CollectionView at Data and scrolls to a remembered
 * row. Each cell is a RowTemplate that learns its owner through a bindable property, builds main
 * and optional group contents from the owner's factory, and shows whichever content's row view
 * accepts the bound item's exact type. The paging fields are shared by ConsumePayload,
 * CanChangePage and ChangePage, and Dispose unhooks events and releases the views, presenters and
 * cell contents the owner tracks.
 */
namespace MiriTro.UI.Objects {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using Enumerations;
    using Interfaces;
    using Managers;
    using Managers.Web;
    using Navigation;
    using Newtonsoft.Json.Linq;
    using ServerModels;
    using UI;
    using UI.Navigation;
    using Utilities;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using View = Xamarin.Forms.View;
    #region MiriTroCollectionView

    /// <summary>
    /// Base for typed collection views. Derived classes supply payload parsing, row views and
    /// grouping, and this class keeps the rows, selection, paging and cell plumbing.
    /// </summary>
    public abstract class MiriTroCollectionView<TRowData> : MiriTroCollectionView, IMiriTroCollectionView, IMiriTroItemsView, IMiriTroScrollableView, IMiriTroViewObject, IMiriTroObject, IMiriTroEntity, IMiriTroObjectSelectableItemID, IDisposable where TRowData: MiriTroCollectionViewRowData {
        /// <summary>
        /// Called inside the data lock by ConsumePayload. The result decides whether rows are
        /// appended, one row is replaced or removed, or the whole list is reconciled.
        /// </summary>
        protected abstract PayloadResult ParsePayloadResult(Context context, JToken payloadData);

        /// <summary>
        /// Builds the row view that each main cell content wraps; called once per
        /// RowTemplateContent through its default CreateRowView.
        /// </summary>
        protected abstract RowView CreateRowView();
        /// <summary>
        /// When true, each cell also gets a group content built from CreateGroupRowView. When
        /// false, the factory returns null for group contents.
        /// </summary>
        protected abstract bool IsGrouped { get; }

        public abstract JObject GeneratePayloadData();

        public abstract void AddChildObject(IMiriTroObject childObject);

        #region IMiriTroObject

        /// <summary>
        /// Null once Dispose has cleared the panel, because both this and MiriTroPanel read
        /// _miriTroPanel.
        /// </summary>
        public IMiriTroForm MiriTroForm => MiriTroPanel?.MiriTroForm;
        public IMiriTroPanel MiriTroPanel => _miriTroPanel;
        public IMiriTroObject MiriTroObject => this;

        /// <summary>
        /// The selected row data object.
        /// </summary>
        public TRowData SelectedItem { get; private set; }

        /// <summary>
        /// The currently selected index.
        /// </summary>
        public int SelectedIndex => ((IMiriTroCollectionView)this).SelectedIndex;

        /// <summary>
        /// Whether the collection has a title.
        /// </summary>
        private bool HasTitle => _titleViewPresenter != null;

        /// <summary>
        /// Whether the collection has a header.
        /// </summary>
        private bool HasHeader => _headerViewPresenter != null;

        /// <summary>
        /// Null by default, so the view reports no save status unless a derived class overrides
        /// this.
        /// </summary>
        public virtual IMiriTroObjectSaveStatus SaveStatus => null;
        /// <summary>
        /// Casts to the base row type to reach ItemID; null when nothing is selected.
        /// </summary>
        DataID IMiriTroObjectSelectableItemID.SelectedItemID => ((MiriTroCollectionViewRowData)SelectedItem)?.ItemID;
        int IMiriTroCollectionView.SelectedIndex {
            // IndexOf gives -1 for a selection that is no longer in Data, and a null Data also
            // yields -1.
            get => Data?.IndexOf(SelectedItem) ?? -1;
            // Out-of-range indices clear the selection instead of throwing. With 3 rows, both 3
            // and -1 set SelectedItem to null, while 2 selects the last row.
            set => SetSelectedItem((Data == null || value < 0 || value >= Data.Count) ? null : Data[value]);
        }

        /// <summary>
        /// Assigning new members always makes the view visible and resets IsEnabled to the helper's
        /// default, overriding earlier SetUIProperty calls.
        /// </summary>
        public virtual MiriTroObjectMembers MiriTroObjectMembers {
            get => _miriTroObjectMembers;
            set {
                var defaultEnabled = Helpers.DefaultEnabledValue;
                _miriTroObjectMembers = value;

                IsVisible = true;
                IsEnabled = defaultEnabled;
            }
        }

        /// <summary>
        /// Null until the first payload or AddItem, and set back to null by Clear or by removing
        /// the last row; RefreshGrid then hands that null to the CollectionView as ItemsSource.
        /// Every assignment and edit of Data in this class happens under _lockObj.
        /// </summary>
        protected ObservableCollection<TRowData> Data { get; private set; }

        /// <summary>
        /// The interface sees the same SelectedItem, typed as the base row data.
        /// </summary>
        MiriTroCollectionViewRowData IMiriTroCollectionView.SelectedItem => SelectedItem;
        #endregion

        #region member variables

        protected ImageSource ButtonSelectImage { get; } = ImageSource.FromFile("ArrowAroundPath_Green.png");
        /// <summary>
        /// Guards Data and the ItemsSource hand-off between payload consumption, AddItem,
        /// RemoveItem, Clear, RowCount and RefreshGrid.
        /// </summary>
        private readonly Object _lockObj = new object();

        /// <summary>
        /// Collects each RowTemplateContent created for this view so the cells are released with
        /// it; RowTemplate removes any entry it disposes itself.
        /// </summary>
        private DisposableItems _disposableItems = new DisposableItems();
        private readonly Disposer _disposer = new Disposer();

        #endregion
        /// <summary>
        /// Builds the fixed layout. Grid row 0 (auto) receives the title or header presenter, row 1
        /// (star) holds the refresh view wrapping the CollectionView, and nothing in this class
        /// places a child in row 2. The item template is only set by the first RefreshGrid.
        /// </summary>
        public MiriTroCollectionView(IMiriTroPanel miriTroPanel) {
            _rowTemplateFactory = new RowTemplateFactory(this);
            _miriTroPanel = miriTroPanel;
            Padding = new Thickness(0, 10, 0, 0);

            _collectionView = new CollectionView {
                HeightRequest = 0,
                BackgroundColor = ThemeManager.Current.FormBackgroundColor,
            };

            // Scrolling to within five items of the end asks for the next page. CanChangePage
            // refuses this when paging is off, all rows are loaded, or a page change is already
            // running.
            _collectionView.RemainingItemsThresholdReached += OnInternalCollectionView_RemainingItemsThresholdReached;
            _collectionView.RemainingItemsThreshold = 5;

            // Native selection is off. Taps are handled by the RowViewPresenter gestures, and the
            // chosen row is kept in SelectedItem.
            _collectionView.SelectionMode = SelectionMode.None;
            // Rows appended by paging keep the current scroll offset.
            _collectionView.ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepScrollOffset;

            // Set out its empty view
            {
                // The CollectionView shows this when ItemsSource is null or empty, which covers a
                // fresh view and one emptied by RemoveItem or Clear.
                var emptyView = new Label {
                    Text = LocalizationManager.t("No data available"),
                    FontSize = 16f,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    BackgroundColor = ThemeManager.Current.PanelBackgroundColor
                };

                // The empty label is exposed to accessibility, with its localized text as its
                // name.
                emptyView
                    .Accessibility()
                    .Include()
                    .Set()
                    .Name(emptyView.Text);

                _collectionView.EmptyView = emptyView;
            }

            // Loaded once and shared by the context menu button of every row presenter.
            _contextMenuImage = Converters.GetFileImageSourceFromString("DotsHorizontalGray.png");

            RowSpacing = 0d;
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            _refreshView = new RefreshView { Content = _collectionView };
            Grid.SetRow(_refreshView, 1);
            Children.Add(_refreshView);

            // Pull-to-refresh reloads this view's panel; see OnRefreshView_Refreshing.
            _refreshView.Refreshing += OnRefreshView_Refreshing;
        }

        /// <summary>
        /// This is async void because it is an event handler. ChangePage catches all of its own
        /// exceptions, so none escape from here.
        /// </summary>
        private async void OnInternalCollectionView_RemainingItemsThresholdReached(object sender, EventArgs e) {
            await ChangePage(Directions.Next);
        }

        protected Type RowDataType => typeof(TRowData);
        protected virtual Type RowGroupingDataType => null;

        #region Title

        /// <summary>
        /// Builds the title once, when the panel finishes creation. It is blocked by a header
        /// already placed by a payload, by null GetTitleData, or by a null CreateTitleRowView. If a
        /// title exists, later calls only rebind it to fresh title data.
        /// </summary>
        private void InitializeTitleView() {
            if (HasHeader) {
                return;
            }

            var data = GetTitleData();
            if (data == null) {
                return;
            }

            if (_titleViewPresenter == null) {
                var titleRowView = CreateTitleRowView(data);

                if (titleRowView == null) {
                    return;
                }

                _titleViewPresenter = new TitleViewPresenter(this, titleRowView);
                AddTitleViewPresenter(_titleViewPresenter);
            }

            if (_titleViewPresenter != null) {
                _titleViewPresenter.BindingContext = data;
            }
        }

        /// <summary>
        /// Header counterpart of the title. It is created on the first payload with non-null
        /// HeaderData and a non-null CreateHeaderRowView result, then rebound by each later payload
        /// that carries header data. Payloads without header data leave the existing header as it
        /// is, and an existing title suppresses headers entirely.
        /// </summary>
        private void RefreshHeaderView(TRowData headerData) {
            if (HasTitle) {
                return;
            }

            if (headerData == null) {
                return;
            }

            if (_headerViewPresenter == null) {
                var headerRowView = CreateHeaderRowView(headerData);
                if (headerRowView == null) {
                    return;
                }

                _headerViewPresenter = new TitleViewPresenter(this, headerRowView);
                AddTitleViewPresenter(_headerViewPresenter);
            }

            if (_headerViewPresenter != null) {
                _headerViewPresenter.BindingContext = headerData;
            }
        }

        /// <summary>
        /// Wraps the presenter in a frame coloured with the divider colour. No grid row is set, so
        /// the frame goes into row 0, above the refresh view.
        /// </summary>
        private void AddTitleViewPresenter(TitleViewPresenter titleViewPresenter) {
            var children = Children;
            children.Add(new ContentView {
                BackgroundColor = ThemeManager.Current.DividerColor,
                Content = titleViewPresenter,
                Padding = new Thickness(0, 1),
                Margin = new Thickness(0, 0, 0, 5)
            });
        }

        /// <summary>
        /// Returns the title data for this view.
        /// </summary>
        protected virtual TRowData GetTitleData() {
            // The default of null means no title is built.
            return default(TRowData);
        }
        #endregion

        /// <summary>
        /// Title creation waits for this call, which is the only caller of InitializeTitleView
        /// here.
        /// </summary>
        public void OnPanelCreationFinished() {
            InitializeTitleView();
        }

        /// <summary>
        /// Values are unboxed directly, so a value of the wrong type throws InvalidCastException;
        /// other property types are ignored. A RowsPerPage of 0 turns paging off in CanChangePage.
        /// </summary>
        public virtual void SetUIProperty(ObjectPropertyTypes objectPropertyType, object value) {
            switch (objectPropertyType) {
                case ObjectPropertyTypes.Enabled:
                    IsEnabled = (bool) value;
                    break;

                case ObjectPropertyTypes.RowsPerPage:
                    _rowsPerPage = (int) value;
                    break;

                case ObjectPropertyTypes.Invisible:
                    IsVisible = !(bool) value;
                    break;
            }
        }

        #region member variables

        /// <summary>
        /// Read under the lock; 0 when Data is null.
        /// </summary>
        public int RowCount {
            get {
                lock (_lockObj) {
                    return Data?.Count ?? 0;
                }
            }
        }
        #endregion

        /// <summary>
        /// Re-enables the view before merging, then brings the CollectionView and scroll position
        /// in line with the merged Data.
        /// </summary>
        public void ConsumeData(ConsumeDataContext context, JToken payloadData) {
            using (StopWatch.Create(nameof(ConsumeData))) {
                IsEnabled = true;

                ConsumePayload(context, payloadData);
                RefreshGrid();
            }
        }
        private void ConsumePayload(Context context, JToken payloadData) {
            using (StopWatch.Create(nameof(ConsumePayload))) {
                lock (_lockObj) {
                    var payload = ParsePayloadResult(context, payloadData);
                    RefreshHeaderView(payload.HeaderData);

                    // Append case: a positive offset with rows already loaded adds the page to the
                    // end. _gridOffset is then reset to 0, so it counts from the start of the
                    // accumulated rows. For example, with 50 rows loaded, a page at offset 50
                    // leaves Data holding 100 rows with offset 0, and CanChangePage compares 0 +
                    // 100 against the total.
                    if (payload.GridOffset > 0 && Data?.Count > 0) {
                        AppendRows(payload);
                        _gridOffset = 0;
                    } else {
                        if (Data != null) {
                            // A payload built for a single row has null GridOffset and
                            // TotalRowCount. The positive-offset test is false for it, so it
                            // reaches this branch and leaves the paging fields untouched.
                            if (payload.RefreshGridRowItemID != null) {
                                RefreshSingleRow(payload);
                            } else {
                                // A full refresh forgets the row remembered by a click or context
                                // menu action, so RefreshGrid will not scroll back to that row.
                                _prevSelectedItem = null;
                                RefreshAllRows(payload);
                            }
                        } else {
                            // First load: the items become the initial list, and the row to scroll
                            // to is chosen for the next RefreshGrid.
                            Data = new ObservableCollection<TRowData>(payload.Items);
                            _firstSelectedItem = GetFirstSelectedItem();
                        }

                        // Any non-null offset is stored here, including 0; only the append branch
                        // resets it.
                        if (payload.GridOffset != null) {
                            _gridOffset = payload.GridOffset.Value;
                        }
                    }

                    // The total from the last payload that carried one drives CanChangePage.
                    if (payload.TotalRowCount != null) {
                        _totalRowCount = payload.TotalRowCount.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Each Add raises its own collection change, in payload order.
        /// </summary>
        private void AppendRows(PayloadResult payloadResult) {
            foreach (var rowData in payloadResult.Items) {
                Data.Add(rowData);
            }
        }

        /// <summary>
        /// Finds the first row whose ItemID.ID matches the refresh ID. An empty Items list deletes
        /// that row; otherwise the first item replaces it in place. With no match, Data is
        /// unchanged.
        /// </summary>
        private void RefreshSingleRow(PayloadResult payloadResult) {
            for (var i = 0; i < Data.Count; i++) {
                var rowData = Data[i];
                if (rowData.ItemID.ID == payloadResult.RefreshGridRowItemID.Value) {
                    if (payloadResult.Items.Count == 0) {
                        Data.RemoveAt(i);
                    } else {
                        Data[i] = payloadResult.Items[0];
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Reconciles Data with the new items slot by slot instead of replacing the collection, so
        /// the CollectionView keeps its ItemsSource and gets per-slot changes. For example, Data
        /// [A, B, C] and items [A, X] keep A because Equals is true, replace B with X, then drop C
        /// from the end.
        /// </summary>
        private void RefreshAllRows(PayloadResult payloadResult) {
            // An empty payload clears the list but leaves Data non-null and still bound.
            if (payloadResult.Items.Count == 0) {
                Data.Clear();
                return;
            }

            for (var i = 0; i < payloadResult.Items.Count; i++) {
                if (i >= Data.Count) {
                    Data.Add(payloadResult.Items[i]);
                } else {
                    if (!Data[i].Equals(payloadResult.Items[i])) {
                        Data[i] = payloadResult.Items[i];
                    }
                }
            }

            while (Data.Count > payloadResult.Items.Count) {
                Data.RemoveAt(Data.Count - 1);
            }
        }

        /// <summary>
        /// Prefers the first row flagged Selected, otherwise the first row; returns null only for
        /// an empty list.
        /// </summary>
        private DataID GetFirstSelectedItem() {
            if (Data.Count == 0) {
                return null;
            }

            for (var i = 0; i < Data.Count; i++) {
                if (Data[i].Selected) {
                    return Data[i].ItemID;
                }
            }

            return Data[0].ItemID;
        }

        /// <summary>
        /// When Data is created here, RefreshGrid is needed to bind it as ItemsSource; later adds
        /// reach the CollectionView through the ObservableCollection itself. The panel row count
        /// and tab badges are updated after every add.
        /// </summary>
        public void AddItem(TRowData item) {
            var shouldRefresh = false;
            lock (_lockObj) {
                if (Data == null) {
                    Data = new ObservableCollection<TRowData>();
                    shouldRefresh = true;
                }

                Data.Add(item);
            }

            if (shouldRefresh) {
                RefreshGrid();
            }

            MiriTroPanel.RowCount = RowCount;
            MiriTroForm.RefreshTabBadges();
        }

        /// <summary>
        /// Removes the first row whose ItemID.ID equals itemID, skipping rows without an ItemID.
        /// Emptying the list sets Data to null and refreshes, so ItemsSource becomes null and the
        /// empty view shows. Removing from a longer list needs no refresh.
        /// </summary>
        public void RemoveItem(Int32 itemID) {
            var shouldRefresh = false;
            lock (_lockObj) {
                if (Data != null) {
                    for (var i = 0; i < Data.Count; i++) {
                        if ((Data[i].ItemID != null) && (Data[i].ItemID.ID == itemID)) {
                            Data.RemoveAt(i);
                            if (Data.Count == 0) {
                                Data = null;
                                shouldRefresh = true;
                            }

                            break;
                        }
                    }
                }
            }

            if (shouldRefresh) {
                RefreshGrid();
            }
        }

        /// <summary>
        /// Drops all rows by unbinding Data rather than clearing it, then refreshes so ItemsSource
        /// becomes null.
        /// </summary>
        public void Clear() {
            lock (_lockObj) {
                Data = null;
            }

            RefreshGrid();
        }

        /// <summary>
        /// The null default means InitializeTitleView adds no title.
        /// </summary>
        protected virtual RowView CreateTitleRowView(TRowData titleRowData) {
            return null;
        }

        /// <summary>
        /// The null default means no header is added, even when payloads carry HeaderData.
        /// </summary>
        protected virtual RowView CreateHeaderRowView(TRowData headerRowData) {
            return null;
        }

        /// <summary>
        /// Builds the row view for group contents, which exist only when IsGrouped is true.
        /// </summary>
        protected virtual RowView CreateGroupRowView() {
            return null;
        }

        /// <summary>
        /// Shows an action sheet with the specified context menu items and processes the chosen one.
        /// </summary>
        private async void ShowContextMenu(TRowData item, IMiriTroContextMenuItem[] contextMenuItems) {
            // Runs inside the form's UI action with delayed progress. A null item or an empty or
            // missing menu ends it before anything is disabled.
            await Helpers.InvokeUIAction(MiriTroForm, async () => {
                if (item == null || contextMenuItems == null || contextMenuItems.Length == 0) {
                    return;
                }

                // Pull-to-refresh stays off while the sheet is open and while the chosen item
                // runs; the finally turns it back on even if the action throws.
                _refreshView.IsEnabled = false;

                try {
                    await Helpers.InvokeUIAction(MiriTroForm, async () => {
                        string result;
                        // The form's spinner is paused only while the action sheet waits for the
                        // user.
                        using (MiriTroForm.PauseSpinner()) {
                            result = await AlertManager.DisplayActionSheet(
                                LocalizationManager.t("Options"),
                                LocalizationManager.t("Cancel"),
                                null,
                                contextMenuItems.Select(i => i.Text).ToArray());
                        }

                        // The choice is matched back by its text. With duplicate texts the first
                        // item wins, and a result that matches no item's text does nothing.
                        var contextMenuItem = contextMenuItems.FirstOrDefault(i => i.Text == result);
                        if (contextMenuItem != null) {
                            await ProcessContextMenuItem(contextMenuItem, item);
                        }
                    }, ProgressTypes.Show, true, false);
                }
                finally {
                    _refreshView.IsEnabled = true;
                }
            }, ProgressTypes.Delayed, false, false);
        }

        /// <summary>
        /// The item template is created once. The value set on it is applied to each RowTemplate
        /// the CollectionView creates, and that template's OnPropertyChanged then builds the cell
        /// contents.
        /// </summary>
        private void RefreshGrid() {
            using (StopWatch.Create(nameof(RefreshGrid))) {
            if (_collectionView.ItemTemplate == null) {
                _collectionView.ItemTemplate = new DataTemplate(typeof(RowTemplate));
                _collectionView.ItemTemplate.SetValue(CollectionViewProperty, this);
            }

            lock (_lockObj) {
                // Reassigning only when the instance differs keeps the CollectionView from
                // reloading after Data was edited in place.
                if (_collectionView.ItemsSource != Data) {
                    _collectionView.ItemsSource = Data;
                }
            }

            // A row remembered from a click or menu action takes priority over the first-load row.
            // Each is used once and then cleared, and an ID that is not in Data is simply dropped.
            if (_prevSelectedItem != null) {
                ScrollTo(_prevSelectedItem);
                _prevSelectedItem = null;
            } else if (_firstSelectedItem != null) {
                ScrollTo(_firstSelectedItem);
                _firstSelectedItem = null;
            }
            }
        }

        /// <summary>
        /// Parses the itemID string to it's complex form.
        /// </summary>
        protected DataID GetItemID(String itemID) {
            // Null for null or empty input.
            if (String.IsNullOrEmpty(itemID)) {
                return null;
            }

            // Strings that DataID.Parse cannot read are treated as a plain number in this view's
            // table; a non-numeric string makes Int32.Parse throw FormatException.
            var retVal = DataID.Parse(itemID);
            if (retVal == null) {
                retVal = new DataID { Table = GetTableName(), ID = Int32.Parse(itemID), };
            }

            return retVal;
        }

        /// <summary>
        /// Returns the table name of the current control.
        /// </summary>
        private String GetTableName() {
            // The lookup order is object members, then panel, then form; if none has a table name,
            // the result is an empty string.
            if (!String.IsNullOrWhiteSpace(MiriTroObjectMembers.TableName)) {
                return MiriTroObjectMembers.TableName;
            }

            if (!String.IsNullOrWhiteSpace(MiriTroPanel.MiriTroPanelMembers.Panel.Table_Name)) {
                return MiriTroPanel.MiriTroPanelMembers.Panel.Table_Name;
            }

            return MiriTroForm.MiriTroFormMembers != null ? MiriTroForm.MiriTroFormMembers.Table_Name : "";
        }

        /// <summary>
        /// Sets the selected row to the specified value and performs the click of the context menu item.
        /// </summary>
        private async Task ProcessContextMenuItem(IMiriTroContextMenuItem contextMenuItem, TRowData item) {
            // Selecting and remembering the row before the click lets the handler read
            // SelectedItem and lets the next RefreshGrid scroll back to that row.
            SetSelectedItem(item);

            _prevSelectedItem = ((MiriTroCollectionViewRowData)item)?.ItemID;
            await contextMenuItem.PerformClickAsync(this);
        }

        protected async void RaiseClickEvent(TRowData item) {
            await Helpers.InvokeUIAction(MiriTroForm, async () => {
                // Selection happens first, so a tap selects the row even when no object members
                // are assigned and no handler runs.
                SetSelectedItem(item);

                if (_miriTroObjectMembers == null) {
                    return;
                }
                _prevSelectedItem = ((MiriTroCollectionViewRowData)item)?.ItemID;

                // A derived view can route the click to row-specific members here.
                var miriTroObjectMembers = GetMiriTroObjectMembersForEvents(item);
                await miriTroObjectMembers.InvokeHandlerAndEvent(this, EventTypes.Click);
            }, ProgressTypes.Delayed, true, false);
        }

        /// <summary>
        /// Returns the object members for the onClick event triggered by this row.
        /// Derived classes should override if row has different object members.
        /// </summary>
        protected virtual MiriTroObjectMembers GetMiriTroObjectMembersForEvents(TRowData item) {
            return MiriTroObjectMembers;
        }
        /// <summary>
        /// The refresh indicator is switched off immediately rather than after the reload. A pull
        /// while the refresh view is disabled, as it is during a context menu, is ignored.
        /// </summary>
        private async void OnRefreshView_Refreshing(object sender, EventArgs e) {
            _refreshView.IsRefreshing = false;
            if (!_refreshView.IsEnabled) {
                return;
            }
            await Helpers.InvokeUIAction(MiriTroForm, async () => {
                // Only this view's panel is reloaded, tagged as a grid pull-down.
                var panelIndices = new[] { MiriTroPanel.PanelIndex };
                await MiriTroForm.RefreshPanelsAsync(null, PanelLoadingSources.GridPullDown, false, false, panelIndices);
            }, ProgressTypes.Delayed, false, false);
        }

        /// <summary>
        /// Returns whether raising the click event on the event handlers should be performed
        /// when an item in the collection view has been tapped.
        /// </summary>
        protected virtual bool ShouldRaiseClickEventOnItemTapped(TRowData item) {
            // Checked both when the tap gesture is wired and again when a tap arrives.
            return true;
        }

        /// <summary>
        /// The only writer of SelectedItem. It raises no event and does not touch the
        /// CollectionView.
        /// </summary>
        protected void SetSelectedItem(TRowData selectedItem) {
            SelectedItem = selectedItem;
        }

        public int? CalcDefaultHeight() {
            return null;
        }

        public void SetFocus() {
        }


        /// <summary>
        /// Returns true if the passed direction is valid.
        /// For example, if a grid has 1 page, every direction is invalid.
        /// As another example, if we are currently at the last page, then
        /// the Last and Next directions are invalid.
        /// </summary>
        private bool CanChangePage(Directions direction) {
            if (_changingPage) {
                // Changing a page is a potentially long asynchronous process that we don't
                // want user interruptions.
                return false;
            }

            if (_rowsPerPage == 0) {
                // If _rowsPerPage != 0 we know that paging is enabled for this grid.
                return false;
            }

            if (_totalRowCount <= _rowsPerPage) {
                // There is only 1 page.
                return false;
            }

            if (direction == Directions.First || direction == Directions.Previous) {
                if (_gridOffset == 0) {
                    // We are at the first page.
                    return false;
                }
            }

            if (direction == Directions.Next || direction == Directions.Last) {
                // Example: with 120 total, 50 per page, offset 0 and 100 rows loaded, 100 < 120,
                // so Next is allowed; once 120 rows are loaded it is refused.
                if (_gridOffset + Data.Count >= _totalRowCount) {
                    // We are at the last page.
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// _changingPage is set only after CanChangePage passes and is cleared in the finally, so
        /// threshold events that fire during the request are refused. The outer catch discards
        /// every exception.
        /// </summary>
        protected async Task ChangePage(Directions direction) {
            try {
                if (!CanChangePage(direction)) {
                    return;
                }

                try {
                    _changingPage = true;

                    await Helpers.InvokeUIAction(MiriTroForm, async () => {
                        using (var eventContext = new EventContext(this)) {
                            int newOffset;
                            switch (direction) {
                                case Directions.First:
                                    newOffset = 0;
                                    break;

                                case Directions.Previous:
                                    // Example: offset 100 with 50 per page requests offset 50.
                                    // CanChangePage has already refused this direction at offset
                                    // 0.
                                    newOffset = _gridOffset - _rowsPerPage;
                                    break;

                                case Directions.Next:
                                    // Next page
                                    // NOTE: we are using Data.Count and not _rowsPerPage,
                                    // since this is what the payload has returned and
                                    // those values may vary.
                                    newOffset = Data.Count;
                                    break;

                                default:
                                    // Last page.
                                    var pageCount = (int) Math.Ceiling(_totalRowCount / (double) _rowsPerPage);
                                    // Example: 120 total with 50 per page gives ceil(2.4) = 3
                                    // pages, so the last page starts at offset 100. Any direction
                                    // other than First, Previous or Next is handled as Last.
                                    newOffset = (pageCount - 1) * _rowsPerPage;
                                    break;
                            }

                            // The new offset reaches the server as the GridOffset panel variable
                            // rather than as a direct argument.
                            eventContext.SetVariable("GridOffset", newOffset);

                            // Requests this object's payload for the form's current item. The
                            // result is handed to the form, not passed to ConsumeData directly
                            // here.
                            var payloadResult = await WebFormServicesManager.Instance.GetObjectPayload(
                                objectID: MiriTroObjectMembers.ObjectId,
                                itemID: MiriTroForm.MiriTroFormMembers.ItemID.ToStringWithTableName(),
                                variables: null,
                                panelVariables: MiriTroForm.GetPanelVariables(eventContext));

                            await MiriTroForm.ApplyObjectsPayload(payloadResult);
                        }
                    }, ProgressTypes.Delayed, false, false);
                }
                finally {
                    _changingPage = false;
                }
            }
            catch {
            }
        }

        /// <summary>
        /// Property values pass through unchanged.
        /// </summary>
        string IMiriTroObject.PreProcessPropertyValue(ObjectPropertyTypes objectPropertyType, string value) {
            return value;
        }

        void IMiriTroObject.OnPropertyChanged(ObjectPropertyTypes objectPropertyType) {
        }

        #region ScrollTo()

        /// <summary>
        /// Centres the matching row without animation; an ID that is not found is ignored.
        /// </summary>
        private void ScrollTo(DataID itemID) {
            if (!FindItem(itemID, out var foundItem)) {
                return;
            }

            _collectionView.ScrollTo(foundItem, position: ScrollToPosition.Center, animate: false);
        }

        /// <summary>
        /// Returns the item that's id is the same as the specified id.
        /// </summary>
        private bool FindItem(DataID id, out TRowData foundItem) {
            foundItem = default(TRowData);

            if (id == null || Data == null) {
                return false;
            }

            // Uses DataID.Equals, so the first row with an equal id wins. A null Data finds
            // nothing.
            foreach (var item in Data) {
                if (id.Equals(item.ItemID)) {
                    foundItem = item;
                    return true;
                }
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Carries the owning view to each RowTemplate through the item template. Because the field
        /// is static in a generic class, each TRowData gets its own property.
        /// </summary>
        private static readonly BindableProperty CollectionViewProperty = BindableProperty.Create(nameof(CollectionViewProperty), typeof(MiriTroCollectionView<TRowData>), typeof(MiriTroCollectionView<TRowData>));
        /// <summary>
        /// Implemented explicitly so the interface reports the Xamarin IsEnabled of this view.
        /// </summary>
        bool IMiriTroObject.IsEnabled => base.IsEnabled;

        #region Dispose

        /// <summary>
        /// Nothing below runs when the disposer reports false. OnDisposed runs while everything is
        /// still in place, and the event handlers are detached before their views are released.
        /// </summary>
        public void Dispose() {
            if (!_disposer.Dispose(this)) {
                return;
            }

            OnDisposed();

            if (_refreshView != null) {
                _refreshView.Refreshing -= OnRefreshView_Refreshing;
                Helpers.Release(ref _refreshView);
            }

            if (_collectionView != null) {
                _collectionView.RemainingItemsThresholdReached -= OnInternalCollectionView_RemainingItemsThresholdReached;
                Helpers.Release(ref _collectionView);
            }

            _miriTroPanel = null;

            Helpers.Release(ref _contextMenuImage);
            Helpers.Release(ref _firstSelectedItem);
            Helpers.Release(ref _prevSelectedItem);
            Helpers.Release(ref _miriTroObjectMembers);
            Helpers.Release(ref _titleViewPresenter);
            Helpers.Release(ref _headerViewPresenter);
            Helpers.Release(ref _disposableItems);
            Helpers.Release(ref _rowTemplateFactory);
        }

        protected virtual void OnDisposed() {
        }

        #endregion

        #region Private member variables

        private RefreshView _refreshView;
        private CollectionView _collectionView;
        private FileImageSource _contextMenuImage;
        private DataID _firstSelectedItem;
        private DataID _prevSelectedItem;
        private MiriTroObjectMembers _miriTroObjectMembers;
        private TitleViewPresenter _titleViewPresenter;
        private TitleViewPresenter _headerViewPresenter;
        private IRowTemplateFactory _rowTemplateFactory;
        private IMiriTroPanel _miriTroPanel;
        /// <summary>
        /// After the first appended page this stays 0, so _gridOffset + Data.Count marks how far
        /// loading has reached.
        /// </summary>
        private int _gridOffset;
        private int _totalRowCount;
        /// <summary>
        /// Used until SetUIProperty sets RowsPerPage.
        /// </summary>
        private const int DEFAULT_ROWS_PER_PAGE = 50;
        private int _rowsPerPage = DEFAULT_ROWS_PER_PAGE;
        /// <summary>
        /// Set while ChangePage waits on the server; CanChangePage refuses every direction while it
        /// is true.
        /// </summary>
        private bool _changingPage;

        #endregion

        #region RowViewPresenter

        /// <summary>
        /// Wraps a RowView in a three-by-two grid. The first column holds the top spacing, the row
        /// view and the bottom spacing; the second holds an optional context menu button spanning
        /// all three rows. The presenter wires tap and long-press gestures to its parent and keeps
        /// accessibility in step with the bound row.
        /// </summary>
        private class RowViewPresenter : AccessibilityContainer<MiriTroGesturesContentView> {

            private const int TOP_SPACING_ROW_INDEX = 0;
            private const int BOTTOM_SPACING_ROW_INDEX = 2;

            private MiriTroGesturesContentView _contextMenuButton;
            private MiriTroCollectionView<TRowData> _parent;

            private Grid _content;
            private TRowData _boundRowData;
            private Image _contextMenuButtonImage;
            private RowView _rowView;

            protected RowView RowView => _rowView;

            protected virtual bool AllowInput => true;

            protected virtual AccessibleControlTypes AccessibleControlType => AccessibleControlTypes.CollectionItem;

            public RowViewPresenter(MiriTroCollectionView<TRowData> parent, RowView rowView) {
                _parent = parent;
                // The grid itself ignores input, but because input transparency is not cascaded,
                // its children still receive it.
                _content = new Grid {InputTransparent = true, CascadeInputTransparent = false};
                InitRowLayout();

                AddRowView(rowView);
                AddContextMenuImage();

                ContentLayout.Content = _content;
            }

            /// <summary>
            /// Delegates the type check to the row view; returns false when there is none.
            /// </summary>
            public bool IsBindable(object bindingContext) {
                return RowView?.IsBindable(bindingContext) ?? false;
            }
            private void InitRowLayout() {
                _content.ColumnSpacing = 2;
                _content.RowSpacing = 0;

                _content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                _content.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                // The outer rows hold the per-row top and bottom padding set in SetBoundRowData.
                _content.RowDefinitions.Add(new RowDefinition());
                _content.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                _content.RowDefinitions.Add(new RowDefinition());
            }
            private void AddRowView(RowView customRowContent) {
                _rowView = customRowContent;
                Grid.SetRow(RowView, 1);
                _content.Children.Add(RowView);
            }

            private ContextMenuIconAvailability GetContextMenuIconAvailability() {
                // A missing row view maps to 0, which is the None member.
                var retVal = RowView?.GetContextMenuIconAvailability() ?? 0;
                // Presenters that take no input keep the button's slot as a hidden placeholder
                // instead of showing it.
                if (!AllowInput && retVal == ContextMenuIconAvailability.Available) {
                    retVal = ContextMenuIconAvailability.Reserved;
                }
                
                return retVal;
            }

            private void AddContextMenuImage() {
                var availability = GetContextMenuIconAvailability();
                if (availability == ContextMenuIconAvailability.None) {
                    return;
                }

                // Width 25 with 10 padding on each side; this slot is also created for a Reserved
                // button that stays hidden.
                _contextMenuButton = new MiriTroGesturesContentView {
                    WidthRequest = 25,
                    Padding = new Thickness(10, 0)
                };

                if (availability == ContextMenuIconAvailability.Available) {
                    _contextMenuButtonImage = new Image {
                        Source = _parent._contextMenuImage,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center
                    };

                    _contextMenuButton.Content = _contextMenuButtonImage;
                    _contextMenuButton.BackgroundColor = ThemeManager.Current.ContextButtonBackgroundColor;
                    // A single press on the button opens the same menu as a long press on the row.
                    _contextMenuButton.SetSinglePressed(OnContextMenuImageSinglePressed);
                    
                    _contextMenuButton
                        ?.Accessibility()
                        ?.Set()
                        ?.ControlType(AccessibleControlTypes.Button)
                        ?.Name(LocalizationManager.t("Options"));
                }
                else {
                    // Reserved: the button is placed in the grid but stays invisible and disabled.
                    HideContextMenuButton();
                }

                Grid.SetRow(_contextMenuButton, TOP_SPACING_ROW_INDEX);
                Grid.SetRowSpan(_contextMenuButton, 3);
                Grid.SetColumn(_contextMenuButton, 1);
                _content.Children.Add(_contextMenuButton);
            }

            private void OnContextMenuImageSinglePressed(object sender) {
                OnLongPressed(sender);
            }

            /// <summary>
            /// Each gesture is set or cleared for the bound row, and either gesture makes the row
            /// announce itself as a button. When input is disallowed, no gesture is touched and the
            /// control type stays as declared.
            /// </summary>
            private void UpdateInput() {
                var controlType = AccessibleControlType;

                if (AllowInput) {
                    // Single Tap
                    if (_parent?.ShouldRaiseClickEventOnItemTapped(_boundRowData) ?? false) {
                        ContentLayout.SetSinglePressed(OnSinglePressed);
                        controlType = AccessibleControlTypes.CollectionItemButton;
                    }
                    else {
                        ContentLayout.SetSinglePressed(null);
                    }
                    
                    // Long Tap
                    if (_contextMenuButton?.IsEnabled ?? false) {
                        // Allow long pressing anywhere within the surface when the context button is available
                        ContentLayout.SetLongPressed(OnLongPressed);
                        controlType = AccessibleControlTypes.CollectionItemButton;
                    }
                    else {
                        ContentLayout.SetLongPressed(null);
                    }
                }

                ContentLayout.Accessibility()?.Set()?.ControlType(controlType);
            }

            private void OnSinglePressed(object sender) {
                // Rechecked at tap time against the row that is currently bound.
                if (_parent?.ShouldRaiseClickEventOnItemTapped(_boundRowData) ?? false) {
                    _parent?.RaiseClickEvent(_boundRowData);
                }
            }

            private void OnLongPressed(object sender) {
                // The menu items are resolved at press time from the bound row's data.
                _parent?.ShowContextMenu(_boundRowData, RowView?.ResolveRowContextMenuItems()?.ToArray());
            }

            /// <summary>
            /// Contexts of another row type are ignored, so the presenter keeps its last row
            /// instead of binding to a mismatched item.
            /// </summary>
            protected override void OnBindingContextChanged() {
                if (!IsBindable(BindingContext)) {
                    return;
                }

                base.OnBindingContextChanged();
                SetBoundRowData(BindingContext as TRowData);
            }

            private void SetBoundRowData(TRowData boundRowData) {
                // Rebinding the same item does nothing. A disposed presenter still records the
                // item but skips all view updates.
                if (_boundRowData == boundRowData) {
                    return;
                }

                _boundRowData = boundRowData;

                if (IsDisposed) {
                    return;
                }

                if (_boundRowData == null) {
                    return;
                }

                // Padding and background come from the row's style; without a style, both spacing
                // rows are 0 high and the background is transparent.
                var padding = ((MiriTroCollectionViewRowData)boundRowData)?.Style?.Padding ?? 0;
                _content.RowDefinitions[TOP_SPACING_ROW_INDEX].Height = padding.Top;
                _content.RowDefinitions[BOTTOM_SPACING_ROW_INDEX].Height = padding.Bottom;
                _content.BackgroundColor = ((MiriTroCollectionViewRowData)boundRowData)?.Style?.BackColor ?? Color.Transparent;

                // The order matters: UpdateInput and SetupViewOrder read
                // _contextMenuButton.IsEnabled, which UpdateContextMenuButton sets for this row.
                UpdateContextMenuButton();
                UpdateAccessibility();

                UpdateInput();
                SetupViewOrder();
            }
            private void UpdateContextMenuButton() {
                if (_contextMenuButton == null) {
                    return;
                }

                // Rows with no resolved menu items hide the button, even when the row type defines
                // menu items.
                if (!IsRowContextMenuVisible()) {
                    HideContextMenuButton();
                    return;
                }

                // A row's own ContextColor overrides the theme colour.
                _contextMenuButton.BackgroundColor = ((MiriTroCollectionViewRowData)_boundRowData)?.ContextColor ?? ThemeManager.Current.ContextButtonBackgroundColor;
                ShowContextMenuButton();
            }
            private bool IsRowContextMenuVisible() {
                if (!AllowInput) {
                    return false;
                }

                // Any resolved item counts; a null result counts as none.
                if (RowView?.ResolveRowContextMenuItems()?.Any() ?? false) {
                    return true;
                }

                return false;
            }

            private void ShowContextMenuButton() {
                if (_contextMenuButton == null) {
                    return;
                }
                
                _contextMenuButton.Opacity = 100;
                _contextMenuButton.IsEnabled = true;
                _contextMenuButton?.Accessibility()?.Include();
            }

            private void HideContextMenuButton() {
                if (_contextMenuButton == null) {
                    return;
                }

                // Hiding keeps the button in the layout, but invisible, disabled and excluded from
                // accessibility.
                _contextMenuButton.Opacity = 0;
                _contextMenuButton.IsEnabled = false;
                _contextMenuButton?.Accessibility()?.Exclude();
            }

            private void UpdateAccessibility() {
                // The name and value come from the row view and are applied by the overridable
                // OnUpdateAccessibility.
                OnUpdateAccessibility(RowView.GetAccessibilityName(), RowView.GetAccessibilityValues());
            }

            protected virtual void OnUpdateAccessibility(string name, string values) {
                ContentLayout
                    ?.Accessibility()
                    ?.Set()
                    ?.Name(name)
                    ?.Value(values);
            }

            /// <summary>
            /// Reading order is the row surface, then the row view's own children, then the button
            /// when it is enabled.
            /// </summary>
            private void SetupViewOrder() {
                ViewOrder.Add(ContentLayout);
                RowView.SetupViewOrder(ViewOrder);

                if (_contextMenuButton?.IsEnabled ?? false) {
                    ViewOrder.Add(_contextMenuButton);
                }

                ViewOrder.Commit();
            }

            /// <summary>
            /// The parent is cleared first, so gesture callbacks that arrive after disposal reach
            /// nothing.
            /// </summary>
            protected override void OnDisposed() {
                _parent = null;

                Helpers.Release(ref _contextMenuButton);
                Helpers.Release(ref _content);
                Helpers.Release(ref _boundRowData);
                Helpers.Release(ref _rowView);
                Helpers.Release(ref _contextMenuButtonImage);

                base.OnDisposed();
            }
        }

        #endregion

        #region TitleViewPresenter

        /// <summary>
        /// Presenter for the title and header. It takes no input, so no tap or long-press handlers
        /// are set, any context button is a hidden placeholder, and it announces itself as a
        /// collection header.
        /// </summary>
        private class TitleViewPresenter : RowViewPresenter {
            public TitleViewPresenter(MiriTroCollectionView<TRowData> parent, RowView rowView) : base(parent, rowView) {
                ContentLayout.Accessibility()?.Set()?.ControlType(AccessibleControlTypes.CollectionHeader);
                VerticalOptions = LayoutOptions.Center;
            }

            protected override AccessibleControlTypes AccessibleControlType => AccessibleControlTypes.CollectionHeader;

            protected override bool AllowInput => false;

            protected override void OnUpdateAccessibility(string name, string values) {
                // The row view's values string becomes the header's accessible name, and no value
                // is set.
                base.OnUpdateAccessibility(values, null);
            }
        }
        #endregion

        #region GroupRowTemplateContent

        /// <summary>
        /// Cell content for group rows, built from the owner's CreateGroupRowView.
        /// </summary>
        private class GroupRowTemplateContent : RowTemplateContent {
            public GroupRowTemplateContent(MiriTroCollectionView<TRowData> parent) : base(parent) {
            }

            protected override RowView CreateRowView(MiriTroCollectionView<TRowData> parent) {
                return parent?.CreateGroupRowView();
            }
        }
        #endregion

        #region MainRowTemplateContent

        /// <summary>
        /// Cell content for ordinary rows, using the base CreateRowView path.
        /// </summary>
        private class MainRowTemplateContent : RowTemplateContent {
            public MainRowTemplateContent(MiriTroCollectionView<TRowData> parent) : base(parent) {
            }
        }
        #endregion

        #region RowTemplateContent

        /// <summary>
        /// One cell layer: a presenter in row 0, a divider in row 1 and a group footer in row 2. It
        /// stays hidden until it is bound to an item its row view accepts, so in a grouped list the
        /// main and group layers that share a RowTemplate show one at a time.
        /// </summary>
        private class RowTemplateContent : ContentView, IDisposable {
            private TRowData _boundRowData;
            private RowViewPresenter _rowViewPresenter;
            private BoxView _divider;
            private Grid _contentGrid;
            private Grid _groupFooter;
            private int _dividerHeight;
            private const int CONTENT_ROW_INDEX = 0;
            private const int DIVIDER_ROW_INDEX = 1;
            private const int GROUP_FOOTER_ROW_INDEX = 2;
            /// <summary>
            /// Total footer height: 10 units of footer colour above a 1-unit divider line.
            /// </summary>
            private const int GROUP_FOOTER_HEIGHT = 11;
            private const int GROUP_FOOTER_BOTTOM_LINE_HEIGHT = 1;

            private bool _initialized;
            private readonly Disposer _disposer = new Disposer();
            private readonly object _locker = new object();

            public RowTemplateContent(MiriTroCollectionView<TRowData> parent) {
                Init(parent);
            }

            private void Init(MiriTroCollectionView<TRowData> parent) {
                // The lock and flag let Init run only once. A null parent still marks it as done
                // and leaves the content empty and hidden.
                lock (_locker) {
                    if (_initialized) {
                        return;
                    }

                    _initialized = true;
                }

                if (parent == null) {
                    return;
                }

                // Hidden until OnBindingContextChanged finds a bindable context.
                IsVisible = false;

                // Registered with the owner so it can be released together with the view.
                parent._disposableItems.Add(this);

                _contentGrid = new Grid();
                _contentGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Star});
                // The divider and footer rows start at 0 height and get a height when that part is
                // first added.
                _contentGrid.RowDefinitions.Add(new RowDefinition {Height = 0});
                _contentGrid.RowDefinitions.Add(new RowDefinition {Height = 0});
                _contentGrid.RowSpacing = 0;
                Content = _contentGrid;

                // The virtual CreateRowView runs during base construction, so the group subclass's
                // override already applies here.
                _rowViewPresenter = new RowViewPresenter(parent, CreateRowView(parent));
                AddContent(_rowViewPresenter, CONTENT_ROW_INDEX);

                // No item is bound yet, so this returns at once; it does real work only on later
                // bindings.
                UpdateContent();
            }

            protected virtual RowView CreateRowView(MiriTroCollectionView<TRowData> parent) {
                return parent?.CreateRowView();
            }

            private void AddContent(View view, int rowIndex, GridLength? height = null) {
                if (height != null) {
                    _contentGrid.RowDefinitions[rowIndex].Height = height.Value;
                }

                Grid.SetRow(view, rowIndex);
                _contentGrid.Children.Add(view);
            }

            protected override void OnBindingContextChanged() {
                // Visibility follows bindability: a context of another type hides this layer and
                // is not passed on.
                if (_rowViewPresenter?.IsBindable(BindingContext) != true) {
                    if (IsVisible) {
                        IsVisible = false;
                    }
                    return;
                }
                else {
                    if (!IsVisible) {
                        IsVisible = true;
                    }
                }
                
                base.OnBindingContextChanged();
                SetBoundRowData(BindingContext as TRowData);
            }

            private void SetBoundRowData(TRowData boundRowData) {
                if (_boundRowData == boundRowData) {
                    return;
                }

                _boundRowData = boundRowData;
                UpdateContent();
            }

            private void UpdateContent() {
                // Nothing is built for an unbound, uninitialized or disposed content.
                if (!_initialized || _disposer.IsDisposed || _boundRowData == null) {
                    return;
                }

                UpdateGroupFooter();
                UpdateDivider();
            }

            private void UpdateGroupFooter() {
                // The footer is built once, on the first row that needs it, and afterwards is only
                // shown or hidden.
                if (((MiriTroCollectionViewRowData)_boundRowData)?.ShowGroupFooter ?? false) {
                    if (_groupFooter == null) {
                        var bottomLine = new BoxView {
                            BackgroundColor = ThemeManager.Current.DividerColor
                        };

                        Grid.SetRow(bottomLine, 1);

                        _groupFooter = new Grid {
                            BackgroundColor = ThemeManager.Current.GridGroupingFooterColor,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            RowSpacing = 0,
                            RowDefinitions = {
                                new RowDefinition {Height = GROUP_FOOTER_HEIGHT - GROUP_FOOTER_BOTTOM_LINE_HEIGHT},
                                new RowDefinition {Height = GROUP_FOOTER_BOTTOM_LINE_HEIGHT}
                            },
                            Children = {bottomLine}
                        };

                        Grid.SetRow(_groupFooter, 1);
                        // AddContent places the footer in the footer row and sets that row to the
                        // full footer height.
                        AddContent(_groupFooter, GROUP_FOOTER_ROW_INDEX, GROUP_FOOTER_HEIGHT);
                    }

                    _groupFooter.IsVisible = true;
                }
                else {
                    if (_groupFooter != null) {
                        _groupFooter.IsVisible = false;
                    }
                }
            }

            private void UpdateDivider() {
                if (((MiriTroCollectionViewRowData)_boundRowData)?.DividerStyle?.Size > 0) {
                    if (_divider == null) {
                        _divider = new BoxView {
                            BackgroundColor = ThemeManager.Current.DividerColor
                        };

                        // The first size seen sets the row height, and later rows with another
                        // size resize it below. For example, a first row with size 2 followed by
                        // one with size 1 changes row 1 from 2 to 1.
                        _dividerHeight = _boundRowData.DividerStyle.Size;
                        AddContent(_divider, DIVIDER_ROW_INDEX, _dividerHeight);
                    }

                    _divider.IsVisible = true;

                    if (_boundRowData.DividerStyle.Size != _dividerHeight) {
                        _dividerHeight = _boundRowData.DividerStyle.Size;
                        _contentGrid.RowDefinitions[DIVIDER_ROW_INDEX].Height = _dividerHeight;
                    }

                    _divider.BackgroundColor = _boundRowData.DividerStyle.Color;
                }
                else {
                    if (_divider != null) {
                        _divider.IsVisible = false;
                    }
                }
            }

            /// <summary>
            /// Releases the presenter and the grids; the owner's _disposableItems list is not
            /// changed here.
            /// </summary>
            public virtual void Dispose() {
                if (!_disposer.Dispose(this)) {
                    return;
                }

                Helpers.Release(ref _rowViewPresenter);
                Helpers.Release(ref _divider);
                Helpers.Release(ref _contentGrid);
                Helpers.Release(ref _groupFooter);
            }
        }
        #endregion

        #region RowDataFactory
        /// <summary>
        /// Hands out fresh cell contents for RowTemplate. The owner creates one factory and
        /// releases it on Dispose.
        /// </summary>
        private interface IRowTemplateFactory : IDisposable {
            MainRowTemplateContent GetNextRowTemplateContent();
            GroupRowTemplateContent GetNextGroupRowTemplateContent();
        }

        private class RowTemplateFactory : IRowTemplateFactory {
            private MiriTroCollectionView<TRowData> _collectionView;

            protected MiriTroCollectionView<TRowData> CollectionView => _collectionView;
            private readonly Disposer _disposer = new Disposer();

            public RowTemplateFactory(MiriTroCollectionView<TRowData> collectionView) {
                _collectionView = collectionView;
            }

            public void Dispose() {
                if (!_disposer.Dispose(this)) {
                    return;
                }

                OnDisposed();
                Helpers.Release(ref _collectionView);
            }

            protected virtual void OnDisposed() {
            }

            /// <summary>
            /// Returns a new content on each call; nothing is pooled.
            /// </summary>
            public virtual MainRowTemplateContent GetNextRowTemplateContent() {
                return new MainRowTemplateContent(CollectionView);
            }

            public virtual GroupRowTemplateContent GetNextGroupRowTemplateContent() {
                // Null when the owner is not grouped; RowTemplate only asks for a group content
                // when IsGrouped is true.
                return CollectionView.IsGrouped ? new GroupRowTemplateContent(CollectionView) : null;
            }
        }
        #endregion

        #region RowTemplate

        /// <summary>
        /// The cell type given to the CollectionView's DataTemplate. It builds its contents when
        /// the owner arrives through CollectionViewProperty and tears them down when the platform
        /// reports that its renderer is gone.
        /// </summary>
        private class RowTemplate : Grid {
            private bool _initialized;
            private MainRowTemplateContent _rowRowTemplate;
            private GroupRowTemplateContent _groupRowTemplateContent;
            private MiriTroCollectionView<TRowData> _collectionView;

            protected override void OnPropertyChanged([CallerMemberName] string propertyName = null) {
                base.OnPropertyChanged(propertyName);

                if (_initialized) {
                    // Null propagation makes the check false when no IDevice service is
                    // registered, so teardown happens only when HasRenderer returns false.
                    if (propertyName == "Renderer" && !DependencyService.Get<IDevice>()?.HasRenderer(this) == true) {
                        UnInitialize();
                    }
                }
                else if (propertyName == CollectionViewProperty.PropertyName) {
                    // Before initialization, only the owner property matters. The null value set
                    // during UnInitialize also reaches Initialize, which then returns early.
                    Initialize();
                }
            }

            private void Initialize() {
                using (StopWatch.Create(nameof(RowTemplate) + '.' + nameof(Initialize))) {
                    // Read from the bindable property that the DataTemplate set on this instance.
                    _collectionView = GetValue(CollectionViewProperty) as MiriTroCollectionView<TRowData>;
                    if (_collectionView == null) {
                        return;
                    }

                    _initialized = true;

                    // The main and group contents are stacked as children of this grid, and their
                    // own bindability checks decide which one shows.
                    _rowRowTemplate = _collectionView?._rowTemplateFactory?.GetNextRowTemplateContent();
                    AddTemplateContent(_rowRowTemplate);

                    if (_collectionView.IsGrouped) {
                        _groupRowTemplateContent = _collectionView?._rowTemplateFactory?.GetNextGroupRowTemplateContent();
                        AddTemplateContent(_groupRowTemplateContent);
                    }
                }
            }

            private void AddTemplateContent(RowTemplateContent content) {
                if (content != null) {
                    Children.Add(content);
                }
            }

            /// <summary>
            /// After teardown, the template can initialize again when the owner property is set
            /// anew.
            /// </summary>
            private void UnInitialize() {
                using (StopWatch.Create(nameof(RowTemplate) + '.' + nameof(UnInitialize))) {
                    _initialized = false;

                    DisposeView(ref _rowRowTemplate);
                    DisposeView(ref _groupRowTemplateContent);

                    SetValue(CollectionViewProperty, null);
                    _collectionView = null;
                }
            }

            /// <summary>
            /// Removes the content from the owner's tracking list before disposing it, so the
            /// owner's Dispose will not release it again.
            /// </summary>
            private void DisposeView<T>(ref T content) where T : RowTemplateContent {
                if (content == null) {
                    return;
                }

                _collectionView?._disposableItems?.Remove(content);
                content?.Dispose();
                content = null;
            }

            /// <summary>
            /// The base call passes the context down to the contents; skipping it before
            /// initialization keeps them from binding early.
            /// </summary>
            protected override void OnBindingContextChanged() {
                if (_collectionView != null && _initialized) {
                    base.OnBindingContextChanged();
                }
            }
        }
        #endregion


        #region PayloadResult

        /// <summary>
        /// This class is used to collect the results of parsing the payload object of this control.
        /// </summary>
        protected class PayloadResult {
            /// <summary>
            /// Null for single-row payloads, in which case ConsumePayload keeps its previous total.
            /// </summary>
            public int? TotalRowCount { get; private set; }
            public int? GridOffset { get; private set; }
            public TRowData HeaderData { get; private set; }

            /// <summary>
            /// The ID of the single row in the collection view that should be refreshed.
            /// </summary>
            public int? RefreshGridRowItemID { get; private set; }

            /// <summary>
            /// Holds the list of rows being described by the current payload object.
            /// </summary>
            public List<TRowData> Items { get; private set; } = new List<TRowData>();

            /// <summary>
            /// A single-row refresh ID takes precedence: the total and offset passed in are ignored
            /// and stay null. For example, (header, 120, 50, 7) gives RefreshGridRowItemID 7 with
            /// null TotalRowCount and GridOffset.
            /// </summary>
            public PayloadResult(TRowData headerData, int totalRowCount, int gridOffset, int? refreshGridRowItemID) {
                HeaderData = headerData;
                if (refreshGridRowItemID != null) {
                    RefreshGridRowItemID = refreshGridRowItemID;
                }
                else {
                    TotalRowCount = totalRowCount;
                    GridOffset = gridOffset;
                }
            }

            /// <summary>
            /// Convenience form with no header and no single-row refresh.
            /// </summary>
            public PayloadResult(int totalRowCount, int gridOffset) : this(null, totalRowCount, gridOffset, null) {
            }
        }
        #endregion

        #region RowView

        /// <summary>
        /// A grid representing a type of row that will appear in the collection view during runtime.
        /// </summary>
        protected abstract class RowView : Grid, IDisposable {

            /// <summary>
            /// The object currently holding the data of this row.
            /// </summary>
            private TRowData _boundRowData;

            /// <summary>
            /// Returns a string to store in the automation peer (row) name property.This property is of particular importance since
            /// it is the name that Narrator uses when selecting rows within the collection view. If a string that is
            /// too long in length is used, the experience suffers from Narrator reading the strings for a long
            /// time before any other navigation action takes place.
            /// </summary>
            public abstract String GetAccessibilityName();

            /// <summary>
            /// Returns a string to store in the automation peer (row) Value property. This property is usually used when
            /// referring to the data of the row in external applications. Narrator also relies on this property
            /// to deliver the data it needs.
            /// </summary>
            public abstract String GetAccessibilityValues();

            /// <summary>
            /// Returns the MiriTroContextMenuItemCollection instance defining all the possible context menu options for this type of row.
            /// </summary>
            protected abstract MiriTroContextMenuItemCollection ContextMenuItems { get; }

            /// <summary>
            /// Derived classes should set their view order by calling viewOrder.Add() in the right order.
            /// </summary>
            public abstract void SetupViewOrder(IViewOrderCollection viewOrder);

            #region Binding

            /// <summary>
            /// A RowView may only be bound to a binding context that fits its TRowData type.
            /// This method is called when there are already other objects currently binding this row view and
            /// attempting to bind yet another instance. In such cases, we have to decide a priori whether the passed
            /// bindingContext can in fact be bound to this row view.
            /// </summary>
            public bool IsBindable(object bindingContext) {
                // An exact type comparison, so subclasses of the expected type are rejected, and a
                // null context gives false while a row data type is set.
                return bindingContext?.GetType() == _boundRowDataType;
            }
            private Type _boundRowDataType;
            #endregion

            #region Context menu

            /// <summary>
            /// Returns the IMiriTroContextMenuItem instances that will appear in this row's
            /// context menu during runtime. Returns null when no context menu should appear
            /// for this row.
            /// </summary>
            public IEnumerable<IMiriTroContextMenuItem> ResolveRowContextMenuItems() {
                // Filters the type's menu items through the bound row's data; returns null when
                // nothing is bound.
                return ((MiriTroCollectionViewRowData)_boundRowData)?.ResolveRowContextMenuItems(ContextMenuItems);
            }

            public virtual ContextMenuIconAvailability GetContextMenuIconAvailability() {
                // Based on the row type's items, not on any one row: Available if any item is
                // visible, otherwise None. The presenter reads this once when it builds its button
                // slot.
                return (ContextMenuItems?.HasAnyVisible() ?? false) ? ContextMenuIconAvailability.Available : ContextMenuIconAvailability.None;
            }
            #endregion

            protected override void OnBindingContextChanged() {
                if (!IsBindable(BindingContext)) {
                    return;
                }

                base.OnBindingContextChanged();
                SetBoundRowData(BindingContext as TRowData);
            }

            private void SetBoundRowData(TRowData boundRowData) {
                if (_boundRowData == boundRowData) {
                    return;
                }

                _boundRowData = boundRowData;

                if (_disposer.IsDisposed) {
                    return;
                }
            }

            #region Dispose
            private readonly Disposer _disposer = new Disposer();

            /// <summary>
            /// The type passed here is the only one IsBindable accepts.
            /// </summary>
            protected RowView(Type boundRowDataType) {
                _boundRowDataType = boundRowDataType;
            }

            public void Dispose() {
                if (!_disposer.Dispose(this)) {
                    return;
                }

                OnDisposed();
                Helpers.Release(ref _boundRowData);
                Helpers.Release(ref _boundRowDataType);
            }

            protected virtual void OnDisposed() {
            }

            protected bool IsDisposed => _disposer.IsDisposed;
            #endregion
        }

        /// <summary>
        /// None is 0, the value RowViewPresenter falls back to when it has no row view.
        /// </summary>
        protected enum ContextMenuIconAvailability {
            None,
            Available,
            Reserved
        }
        #endregion

        protected enum Directions {
            First,
            Previous,
            Next,
            Last
        }

        protected enum BindingStates {
            Unbound,
            Binding,
            Bounded
        }
    }
    #endregion
}

/*
 * A drill-down tree browser that lists one level of child rows at a time, with a breadcrumb path
 * above the list and a text filter. Node types are registered in order through AddMiriTroTreeNode,
 * and that order sets the hierarchy: the first type supplies the root rows and each next type
 * supplies the children of the one before it. Tapping a row that has children pushes it onto the
 * path panel. RefreshChilds then either shows rows cached under "parentItemID-nodeObjectID" or
 * requests that level's payload from the web services manager. ConsumeData builds rows from a
 * payload and caches them under the same key form. A row's select button sets SelectedItemID and
 * raises ValueChanged.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.ServerModels;
using MiriTro.Utilities;
using Xamarin.Forms;

namespace MiriTro.UI.Objects
{
    /// <summary>
    /// A Grid that serves as an items view, a scrollable view and a provider of a selected item ID.
    /// Its state is the registered node types, the cache of loaded levels, and the unfiltered rows
    /// of the level on screen.
    /// </summary>
    public class MiriTroTreeView : Grid, IMiriTroItemsView, IMiriTroScrollableView, IMiriTroObjectSelectableItemID
    {
        private MiriTroObjectMembers _miriTroObjectMembers;

        /// <summary>
        /// Node-type definitions in registration order; a type's position decides which type
        /// supplies the children of its rows (see GetChildNodeObjectID).
        /// </summary>
        private List<MiriTroTreeNode> _miriTroTreeNodes;
        private ListView _listView;
        private Label _emptyLabel;
        private Grid _contentPanel;
        private MiriTroEntry _filterTextBox;
        private TreeNodePathPanel _treeNodePathPanel;
        private MiriTroButton _clearFilterButton;
        /// <summary>
        /// Loaded levels keyed "parentItemID-nodeObjectID", e.g. "0-42" for the root rows of node
        /// object 42. Entries are only added or overwritten here, never removed, so revisiting a
        /// level reuses its rows without a server call.
        /// </summary>
        private Dictionary<string, List<TreeNodeData>> _treeNodeCache;

        /// <summary>
        /// Unfiltered rows of the current level; ApplyFilter always filters from this list rather
        /// than from the ListView source, so clearing or widening the filter brings hidden rows
        /// back.
        /// </summary>
        private List<TreeNodeData> _currentTreeNodes;

        public IMiriTroForm MiriTroForm => MiriTroPanel?.MiriTroForm;

        public IMiriTroPanel MiriTroPanel { get; private set; }

        public IMiriTroObject MiriTroObject => this;

        public MiriTroObjectMembers MiriTroObjectMembers
        {
            get => _miriTroObjectMembers;
            // Assigning members always makes the view visible and enabled again, whatever an
            // earlier Enabled property set.
            set
            {
                _miriTroObjectMembers = value;
                IsVisible = true;
                IsEnabled = true;
            }
        }

        bool IMiriTroObject.IsEnabled => IsEnabled;

        /// <summary>
        /// Set only by a row's select button, from that row's node-type table name and item ID.
        /// </summary>
        public DataID SelectedItemID { get; private set; }

        public IMiriTroObjectSaveStatus SaveStatus => null;

        private DisposableItems _disposableItems = new DisposableItems();

        public MiriTroTreeView(IMiriTroPanel miriTroPanel)
        {
            MiriTroPanel = miriTroPanel;

            Padding = new Thickness(0, 10, 0, 0);

            // The cache and node-type list start empty; nothing is shown until ConsumeData
            // receives a level with rows.
            _treeNodeCache = new Dictionary<string, List<TreeNodeData>>();
            _miriTroTreeNodes = new List<MiriTroTreeNode>();            

            // Shown in place of the content until the first non-empty level arrives.
            _emptyLabel = new Label
            {
                Text = LocalizationManager.t("No data available"),
                FontSize = 16,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 100),
                IsVisible = true
            };

            // Hidden at first; only ConsumeData makes it visible. Rows are a fixed 40-unit filter
            // row, an auto-height path row and a star list row; columns are star for the entry and
            // auto for the clear button.
            _contentPanel = new Grid { IsVisible = false, HeightRequest = 0 };
            _contentPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) });
            _contentPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            _contentPanel.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            _contentPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            _contentPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

            _filterTextBox = new MiriTroEntry { Placeholder = LocalizationManager.t("Filter"), Margin = new Thickness(10, 0, 0, 0) };
            // Every text change refilters the current rows.
            _filterTextBox.TextChanged += OnFilterTextBox_TextChanged;

            _clearFilterButton = new MiriTroButton
            {
                ImageSource = FontImageSource.FromFile("CircleXBlue.png"),
                Margin = new Thickness(0, 0, 9, 0)                
            };
            _clearFilterButton.SetSinglePressed(OnClearFilterPressed);

            _treeNodePathPanel = new TreeNodePathPanel();
            // Clicking a breadcrumb reloads the level of the button that is now selected.
            _treeNodePathPanel.OnClick += TreeNodePathPanel_OnClick;

            _listView = new ListView
            {                
                BackgroundColor = ThemeManager.Current.FormBackgroundColor
            };
            _listView.ItemTapped += MiriTroListView_ItemTapped;

            // Children.Add(view, left, right, top, bottom): the entry takes column 0 of row 0 and
            // the clear button takes column 1 of row 0. The path panel and the list each span both
            // columns, in rows 1 and 2.
            _contentPanel.Children.Add(_filterTextBox, 0, 1, 0, 1);
            _contentPanel.Children.Add(_clearFilterButton, 1, 2, 0, 1);

            _contentPanel.Children.Add(_treeNodePathPanel, 0, 2, 1, 2);
            _contentPanel.Children.Add(_listView, 0, 2, 2, 3);

            // Both views are added without positions, so they share the same cell; their
            // visibility decides which one shows.
            Children.Add(_emptyLabel);
            Children.Add(_contentPanel);

            // Each cell made from this template binds by name to the properties of a TreeNodeData
            // row.
            _listView.ItemTemplate = new DataTemplate(CreateViewCell);
        }

        private void OnFilterTextBox_TextChanged(object sender, EventArgs e)
        {
            ApplyFilter();
        }

        /// <summary>
        /// Row model for the list; it is also the payload of each breadcrumb button.
        /// </summary>
        private class TreeNodeData
        {
            public TreeNodeData()
            {
                // These defaults describe the root "Main" breadcrumb, which has item ID 0 and no
                // owning node type.
                ItemID = 0;
                Text = "";
                ChildCount = 0;
            }

            public int ItemID { get; set; }
            public string Text { get; set; }
            public int ChildCount { get; set; }
            /// <summary>
            /// Fills the localized pattern with the count, e.g. ChildCount 3 puts 3 into "{0}
            /// sub-item(s)".
            /// </summary>
            public string ChildCountText => string.Format(LocalizationManager.t("{0} sub-item(s)"), ChildCount);
            public MiriTroTreeNode MiriTroTreeNode { get; set; }
            public ImageSource Image { get; set; }
            /// <summary>
            /// Comes from the owning node type's HideSelect tag (see ConsumeData).
            /// </summary>
            public bool IsSelectVisible { get; set; }
        }
       
        /// <summary>
        /// Builds a horizontal row: the node-type image, a vertical stack with the text and the
        /// child count, and a select button pushed to the end. Bindings use property names as
        /// strings, so they must match the TreeNodeData property names.
        /// </summary>
        private ViewCell CreateViewCell()
        {
            try
            {
                const string textBinding = "Text", subTextBinding = "ChildCountText", imageSourceBinding = "Image";

                var mainStackLayout = new StackLayout { Padding = new Thickness(5, 0), Spacing = 1 };

                var subStackLayout = new StackLayout { Padding = new Thickness(10, 2), Spacing = 1, Orientation = StackOrientation.Horizontal };

                Image image = new Image();
                image.SetBinding(Image.SourceProperty, imageSourceBinding);
                subStackLayout.Children.Add(image);

                var primaryTextLabel = new Label { LineBreakMode = LineBreakMode.NoWrap };
                primaryTextLabel.SetBinding(Label.TextProperty, textBinding);
                
                mainStackLayout.Children.Add(primaryTextLabel);

                var secondaryTextLabel = new Label { LineBreakMode = LineBreakMode.NoWrap, TextColor = Color.Gray, FontSize = 10 };
                secondaryTextLabel.SetBinding(Label.TextProperty, subTextBinding);
                
                mainStackLayout.Children.Add(secondaryTextLabel);

                mainStackLayout.VerticalOptions = LayoutOptions.Center;
                subStackLayout.Children.Add(mainStackLayout);                

                MiriTroButton selectButton = new MiriTroButton
                {
                    ImageSource = FontImageSource.FromFile("ArrowAroundPath_Green.png"),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                };
                selectButton.SetSinglePressed(SelectButton_SinglePressed);
                // Node types tagged HideSelect show rows without the select button.
                selectButton.SetBinding(MiriTroButton.IsVisibleProperty, "IsSelectVisible");
                subStackLayout.Children.Add(selectButton);
                // Every button created by the template is tracked in _disposableItems so Dispose
                // releases them together.
                _disposableItems.Add(selectButton);

                return new ViewCell { View = subStackLayout };
            }
            catch (Exception ex)
            {
                // If building the template fails, the error is logged and the cell shows an
                // "Error" label instead of the exception reaching the ListView.
                LogManager.Error(ex, "Failed to create row template");
                return new ViewCell { View = new Label { Text = "Error" } };
            }
        }

        /// <summary>
        /// An async void handler; its work runs through InvokeUIAction with delayed progress.
        /// </summary>
        private async void SelectButton_SinglePressed(object sender)
        {
            await Helpers.InvokeUIAction(MiriTroForm, async () =>
            {
                // The button inherits the cell's BindingContext, which is the TreeNodeData of the
                // pressed row.
                var treeNode = (sender as View).BindingContext as TreeNodeData;

                // The table name comes from the node type that produced the row, so equal item IDs
                // from different levels give different DataIDs.
                SelectedItemID = new DataID(treeNode.MiriTroTreeNode.MiriTroObjectMembers.TableName, treeNode.ItemID);

                if (_miriTroObjectMembers != null)
                {
                    // Listeners are notified only once object members have been assigned.
                    await _miriTroObjectMembers.InvokeEvent(this, EventTypes.ValueChanged);
                }
            }, ProgressTypes.Delayed);
        }

        /// <summary>
        /// Case-insensitive substring match under the current culture; e.g. the filter "ab" keeps
        /// "Cabin" and "ABC". A blank or whitespace-only filter restores the full level.
        /// </summary>
        private void ApplyFilter()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(_filterTextBox.Text))
                {
                    // Skips reassigning when the list already shows the full level.
                    if (_listView.ItemsSource != _currentTreeNodes)
                    {
                        _listView.ItemsSource = _currentTreeNodes;
                    }
                }
                else
                {
                    // The filtered result is a new array; _currentTreeNodes itself is left
                    // unchanged.
                    _listView.ItemsSource = _currentTreeNodes.Where(treeNode =>
                    {
                        return treeNode.Text.IndexOf(_filterTextBox.Text, StringComparison.CurrentCultureIgnoreCase) >= 0;

                    }).ToArray();
                }
            }
            catch
            {
            }
        }

        private void OnClearFilterPressed(object sender)
        {
            // If the text was not empty, this raises TextChanged, which already refilters; the
            // explicit call below covers the case where the text was empty.
            _filterTextBox.Text = string.Empty;
            ApplyFilter();
        }

        private void TreeNodePathPanel_OnClick(object sender, EventArgs e)
        {
            // Reloads the level selected in the path without awaiting it; Forget discards the
            // returned task.
            Helpers.InvokeUIAction(MiriTroForm, RefreshChilds, ProgressTypes.None, true).Forget();
        }

        public void AddChildObject(IMiriTroObject childObject)
        {
        }

        public int? CalcDefaultHeight()
        {
            return null;
        }

        /// <summary>
        /// Reads NodeObjectID, ParentNodeItemID and a Rows array whose items carry ItemID, Text and
        /// ChildCount.
        /// </summary>
        public void ConsumeData(ConsumeDataContext context, JToken payloadData)
        {
            if (payloadData != null)
            {
                var treeNodes = new List<TreeNodeData>();
                
                var treeNodeObjectID = payloadData["NodeObjectID"].ToString();
                var parentNodeItemID = payloadData["ParentNodeItemID"].ToString();

                MiriTroTreeNode parentMiriTroTreeNode = null;
                // The first registered node type whose ObjectId, as a string, equals NodeObjectID
                // becomes the owner of the rows.
                foreach (var node in _miriTroTreeNodes)
                {
                    if (node.MiriTroObjectMembers.ObjectId.ToString() == treeNodeObjectID)
                    {
                        parentMiriTroTreeNode = node;
                        break;
                    }
                }

                if (parentMiriTroTreeNode == null)
                {
                    // Payloads for node types this view did not register are ignored, leaving the
                    // cache and the list unchanged.
                    return;
                }

                // Computed once per payload, so every row of a level shares the same select-button
                // visibility.
                bool isSelectVisible = !parentMiriTroTreeNode.MiriTroObject.ContainTag("HideSelect");

                foreach (var objectData in payloadData["Rows"] as JArray)                
                {
                    var treeNode = new TreeNodeData
                    {
                        ItemID = objectData.Value<int>("ItemID"),
                        Text = context.ResolvePlaceholders(objectData.Value<string>("Text"), true),
                        ChildCount = objectData.Value<int>("ChildCount"),
                        MiriTroTreeNode = parentMiriTroTreeNode,
                        Image = parentMiriTroTreeNode.ImageSource,
                        IsSelectVisible = isSelectVisible
                    };
                    treeNodes.Add(treeNode);
                }

                // Must match the key that RefreshChilds builds, e.g. parent item 7 and node object
                // 42 give "7-42". An empty level is cached as well, so it is not requested again.
                _treeNodeCache[parentNodeItemID + "-" + treeNodeObjectID] = treeNodes;

                // An empty level leaves the previous rows and the empty label or content panel as
                // they were.
                if (treeNodes.Count > 0)
                {
                    _contentPanel.IsVisible = true;
                    _emptyLabel.IsVisible = false;

                    _currentTreeNodes = treeNodes;
                    _listView.ItemsSource = treeNodes;

                    // Clears any filter so the new level is shown in full.
                    OnClearFilterPressed(this);
                }
            }
        }

        /// <summary>
        /// Returns false at the root so the caller can handle the back action itself; otherwise
        /// selects the previous breadcrumb and reloads that level.
        /// </summary>
        public async Task<bool> NavigateBack()
        {
            if (!_treeNodePathPanel.NavigateBack())
            {
                return false;
            }
            await RefreshChilds();
            return true;
        }

        public JObject GeneratePayloadData()
        {
            return null;
        }

        public void SetFocus()
        {
        }

        /// <summary>
        /// Image sets the icon of the root breadcrumb. Enabled casts the value to bool, so any
        /// other value type throws. All other property types are ignored.
        /// </summary>
        public void SetUIProperty(ObjectPropertyTypes objectPropertyType, object value)
        {
            switch (objectPropertyType)
            {
                case ObjectPropertyTypes.Image:
                    _treeNodePathPanel.SetMainTreeNodeImageSource(value as ImageSource);
                    break;
                case ObjectPropertyTypes.Enabled:
                    IsEnabled = (bool)value;
                    break;
            }
        }

        /// <summary>
        /// The order of calls defines the hierarchy; see GetChildNodeObjectID.
        /// </summary>
        public MiriTroTreeNode AddMiriTroTreeNode(ServerModels.Objects obj)
        {
            // Throws for any other object type ID.
            if (obj.Object_Type_ID != 17)
            {
                throw new Exception("Object must be of type TreeNode");
            }

            var miriTroTreeNode = new MiriTroTreeNode(this)
            {
                MiriTroObjectMembers = new MiriTroObjectMembers(obj)                
            };
            ((IMiriTroObject)miriTroTreeNode).SetObjectProperties(obj.Object_Properties);

            // Registration happens only after the object properties have been applied.
            _miriTroTreeNodes.Add(miriTroTreeNode);

            return miriTroTreeNode;
        }        

        /// <summary>
        /// Tapping a row that has children drills into it; tapping a leaf row does nothing beyond
        /// clearing the highlight.
        /// </summary>
        private async void MiriTroListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            await Helpers.InvokeUIAction(MiriTroForm, async () =>
            {
                // Clears the selection so the same row can be tapped again.
                _listView.SelectedItem = null;

                var selectedTreeNode = e.Item as TreeNodeData;

                if (selectedTreeNode.ChildCount > 0)
                {
                    // The push runs on the main thread because it changes the path panel's
                    // children.
                    await Helpers.InvokeOnMainThread(() =>
                    {
                        _treeNodePathPanel.Push(selectedTreeNode);
                    });
                    await RefreshChilds();
                }
            }, ProgressTypes.Delayed, true);
        }

        /// <summary>
        /// Returns the ObjectId of the node type that supplies the children of the given row, or 0
        /// for no further level. Example: with types [A, B] registered, null (the root) gives A, a
        /// row of A gives B, and a row of B gives 0, or B again if B is RepeatingParentChild, which
        /// allows any depth.
        /// </summary>
        private int GetChildNodeObjectID(TreeNodeData treeNodeData)
        {
            if (_miriTroTreeNodes.Count == 0)
            {
                return 0;
            }
            else if (treeNodeData == null)
            {
                return _miriTroTreeNodes[0].MiriTroObjectMembers.ObjectId;
            }
            else
            {
                // Null entries are skipped. A match that is last but not repeating does not
                // return, so the loop goes on and ends with 0 unless a later entry matches.
                for (int i = 0; i < _miriTroTreeNodes.Count; i++)
                {
                    var miriTroTreeNode = _miriTroTreeNodes[i];
                    if (miriTroTreeNode != null)
                    {
                        if (miriTroTreeNode.MiriTroObjectMembers.ObjectId == treeNodeData.MiriTroTreeNode.MiriTroObjectMembers.ObjectId)
                        {
                            if (i < _miriTroTreeNodes.Count - 1)
                            {
                                return _miriTroTreeNodes[i + 1].MiriTroObjectMembers.ObjectId;
                            }
                            else if (miriTroTreeNode.RepeatingParentChild)
                            {
                                return miriTroTreeNode.MiriTroObjectMembers.ObjectId;
                            }
                        }
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Looks up the level under the selected breadcrumb (null means root). On a cache miss it
        /// fetches the payload and applies it to the form without touching the list here; on a hit
        /// it shows the cached rows.
        /// </summary>
        private async Task RefreshChilds()
        {
            var treeNodeData = _treeNodePathPanel.GetSelectedTreeNode();
            int nextNodeObjectID = GetChildNodeObjectID(treeNodeData);
            if (nextNodeObjectID == 0)
            {
                // Rows of the deepest, non-repeating type have no child level to load.
                return;
            }

            // The root level uses parent item ID 0, so its key is e.g. "0-42".
            int treeNodeItemID = treeNodeData == null ? 0 : treeNodeData.ItemID;
            string key = string.Format("{0}-{1}", treeNodeItemID, nextNodeObjectID);
            if (!_treeNodeCache.TryGetValue(key, out List<TreeNodeData> treeNodes))
            {
                // The form shows progress until the request and the payload application finish.
                using (MiriTroForm.BeginProgress(true))
                {
                    using (var context = new EventContext(this))
                    {
                        // Tells the server which tree view and which parent item the child rows
                        // are for; the context is passed on through GetPanelVariables.
                        context.SetVariable("TreeViewObjectID", _miriTroObjectMembers.ObjectId.ToString());
                        context.SetVariable("ParentNodeItemID", treeNodeItemID.ToString());

                        var payloadStr = await Managers.Web.WebFormServicesManager.Instance.GetObjectPayload(
                            nextNodeObjectID, 
                            MiriTroForm.MiriTroFormMembers.ItemID.ToStringWithTableName(), 
                            null,
                            MiriTroForm.GetPanelVariables(context));
                        await MiriTroForm.ApplyObjectsPayload(payloadStr);
                    }
                }
                return;
            }
            if (treeNodes != null)
            {
                // The list and the filter are updated on the main thread because they are UI
                // state.
                await Helpers.InvokeOnMainThread(() =>
                {
                    _currentTreeNodes = treeNodes;
                    _listView.ItemsSource = treeNodes;
                    // If text was present, this raises TextChanged, which refilters against the
                    // level just set.
                    _filterTextBox.Text = string.Empty;
                });
            }
        }

        /// <summary>
        ///  TreeNodePath panel
        /// </summary>
        private class TreeNodePathPanel : StackLayout, IDisposable
        {
            /// <summary>
            /// Buttons ordered from the root to the deepest node; index 0 is the "Main" root button
            /// added by the constructor.
            /// </summary>
            private FlexLayout _items;

            /// <summary>
            /// Path depth not counting the root, so a panel holding only the root gives 0.
            /// </summary>
            public int TreeNodePathLength => _items.Children.Count - 1;

            public event EventHandler OnClick;

            public TreeNodePathPanel()
            {
                Children.Add(_items = new FlexLayout
                {
                    Wrap = FlexWrap.Wrap,
                    Direction = FlexDirection.Row,
                    JustifyContent = FlexJustify.Start,
                    AlignItems = FlexAlignItems.Start,
                    AlignContent = FlexAlignContent.Start,
                    Padding = new Thickness(10, 0)
                });

                // The root button carries a default TreeNodeData; GetSelectedTreeNode never
                // returns it, so a selected root stands for null.
                Push(new TreeNodeData { Text = LocalizationManager.t("Main") });
            }

            private readonly Disposer _disposer = new Disposer();

            public void SetMainTreeNodeImageSource(ImageSource imageSource)
            {
                GetButtonAt(0).ImageSource = imageSource;
            }

            private TreeNodePathButton GetButtonAt(int index)
            {
                // A negative index returns null rather than indexing the children.
                if (index < 0)
                {
                    return null;
                }
                else
                {
                    return _items.Children[index] as TreeNodePathButton;
                }
            }

            /// <summary>
            /// Drops every button after the selected one, shows a separator after the last
            /// remaining button, then adds the new button as selected. Example: with Main|A|B and A
            /// selected, pushing C gives Main|A|C with C selected.
            /// </summary>
            public void Push(TreeNodeData treeNodeData)
            {
                if (_items.Children.Count > 0)
                {
                    int selectedButtonIndex = GetSelectedButtonIndex();
                    if (selectedButtonIndex >= 0)
                    {
                        GetButtonAt(selectedButtonIndex).Selected = false;
                    }
                    RemoveButtons(selectedButtonIndex);
                    // After removal, TreeNodePathLength is the index of the last remaining button.
                    GetButtonAt(TreeNodePathLength).ShowSeparator = true;
                }
                CreateButton(treeNodeData);
            }

            private int GetSelectedButtonIndex()
            {
                for (int i = 0; i < _items.Children.Count; i++)
                {
                    var child = _items.Children[i] as TreeNodePathButton;
                    if (child != null)
                    {
                        if (child.Selected)
                        {
                            return i;
                        }
                    }
                }
                return -1;
            }

            private void RemoveButtons(int fromIndex)
            {
                // Keeps the buttons at indexes 0 through fromIndex; each removed button is
                // disposed before it leaves the layout.
                while (_items.Children.Count > fromIndex + 1)
                {
                    int lastIndex = _items.Children.Count - 1;
                    GetButtonAt(lastIndex).Dispose();
                    _items.Children.RemoveAt(lastIndex);
                }
            }

            /// <summary>
            /// The new button starts selected; Push has already deselected the previous one.
            /// </summary>
            private void CreateButton(TreeNodeData treeNodeData)
            {
                var pathButton = new TreeNodePathButton(treeNodeData)
                {
                    Selected = true
                };

                pathButton.SetOnClick(PathButton_OnClick);

                _items.Children.Add(pathButton);
            }

            private async void PathButton_OnClick(object sender)
            {
                await Helpers.InvokeUIAction(null, () =>
                {
                    // Leaves only the clicked button selected, then tells the tree view to reload
                    // that level. The Cast relies on every child being a path button, which holds
                    // because CreateButton adds the only children.
                    foreach (var child in _items.Children.Cast<TreeNodePathButton>())
                    {
                        child.Selected = sender == child;
                    }
                    OnClick?.Invoke(this, EventArgs.Empty);
                }, ProgressTypes.Delayed);
            }

            /// <summary>
            /// Returns false at the root or when the root is selected. Otherwise it selects the
            /// button before the selected one; the later buttons stay in the path, and the next
            /// Push removes them.
            /// </summary>
            public bool NavigateBack()
            {
                if (TreeNodePathLength == 0 || GetButtonAt(0).Selected)
                {
                    return false;
                }
                else
                {
                    for (int i = 0; i < TreeNodePathLength; i++)
                    {
                        var button = GetButtonAt(i + 1);
                        if (button?.Selected == true)
                        {
                            GetButtonAt(i).Selected = true;
                            button.Selected = false;
                            return true;
                        }
                    }
                    return false;
                }
            }

            public TreeNodeData GetSelectedTreeNode()
            {
                // Starts at index 1, so a selected root gives null, which GetChildNodeObjectID and
                // RefreshChilds treat as the root level.
                for (int i = 1; i < _items.Children.Count; i++)
                {
                    var button = GetButtonAt(i);
                    if (button.Selected)
                    {
                        return button.TreeNodeData;
                    }
                }
                return null;
            }

            public void Dispose()
            {
                // Releases the buttons and the layout only when _disposer.Dispose returns true.
                if (!_disposer.Dispose(this))
                {
                    return;
                }
                Helpers.ReleaseAll(_items.Children.Cast<TreeNodePathButton>());
                Helpers.Release(ref _items);
            }

            /// <summary>
            /// A breadcrumb whose column 0 holds a tappable rounded box with the node image and
            /// text, and whose fixed 10-unit column 1 holds the "|" separator.
            /// </summary>
            private class TreeNodePathButton : Grid, IDisposable
            {
                private TreeNodeData _treeNodeData;

                private MiriTroRoundedBox _background;
                private Label _label;
                private Image _image;
                private Label _separator;
                private bool _selected;

                private Action<object> _action;

                private Grid _buttonGrid;
                private MiriTroGesturesContentView _button;

                public bool ShowSeparator
                {
                    // Reports false until a separator exists, so setting false before one is
                    // created does nothing.
                    get => _separator?.IsVisible ?? false;
                    set
                    {
                        if (ShowSeparator == value)
                        {
                            return;
                        }

                        // The separator is created on the first request to show it.
                        if (_separator == null)
                        {
                            Children.Add(_separator = new Label
                            {
                                Text = "|",
                                FontAttributes = FontAttributes.Bold,
                                FontSize = 12,
                                HorizontalTextAlignment = TextAlignment.Center,
                                VerticalTextAlignment = TextAlignment.Center
                            }, 1, 2, 0, 1);
                        }

                        _separator.IsVisible = value;
                    }
                }

                public bool Selected
                {
                    get => _selected;
                    set
                    {
                        // Recolors the background and text from the current theme each time, even
                        // if the value did not change.
                        _selected = value;

                        _background.BackgroundColor = value ? ThemeManager.Current.LanveRixBlue : ThemeManager.Current.FormBackgroundColor;
                        _label.TextColor = value ? ThemeManager.Current.TextColorSelected : ThemeManager.Current.TextColor;
                    }
                }

                public TreeNodeData TreeNodeData => _treeNodeData;

                public ImageSource ImageSource
                {
                    get => _image.Source;
                    set => _image.Source = value;
                }

                public TreeNodePathButton(TreeNodeData treeNodeData)
                {
                    _treeNodeData = treeNodeData;

                    HeightRequest = 28;

                    ColumnSpacing = 0;
                    Margin = new Thickness(0, 0, 0, 3);
                    ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) });

                    _button = new MiriTroGesturesContentView
                    {
                        Content = _buttonGrid = new Grid
                        {
                            ColumnSpacing = 0,
                            ColumnDefinitions =
                            {
                                new ColumnDefinition { Width = GridLength.Auto },
                                new ColumnDefinition { Width = GridLength.Auto }
                            },                            
                        }
                    };

                    // The rounded background spans both inner columns, behind the image and the
                    // label.
                    _buttonGrid.Children.Add(_background = new MiriTroRoundedBox
                    {
                        BackgroundColor = ThemeManager.Current.FormBackgroundColor,
                        CornerRadius = 5
                    }, 0, 2, 0, 1);

                    _buttonGrid.Children.Add(_image = new Image 
                    { 
                        Source = treeNodeData.Image,                        
                        WidthRequest = 18,
                        Margin = new Thickness(4)
                    }, 0, 0);

                    _buttonGrid.Children.Add(_label = new Label
                    {
                        Text = treeNodeData.Text,
                        FontSize = 9,
                        Margin = new Thickness(0, 0, 5, 0),
                        VerticalOptions = LayoutOptions.Center
                    }, 1, 0);
                
                    Children.Add(_button);
                    
                    _button.SetSinglePressed(OnSinglePressed);
                }

                /// <summary>
                /// Passes the button itself as the sender, which PathButton_OnClick compares
                /// against each child to set the selection.
                /// </summary>
                private void OnSinglePressed(object sender)
                {
                    _action?.Invoke(this);
                }

                public void SetOnClick(Action<object> action)
                {
                    _action = action;
                }

                private readonly Disposer _disposer = new Disposer();

                public void Dispose()
                {
                    if (!_disposer.Dispose(this))
                    {
                        return;
                    }
                    Helpers.Release(ref _treeNodeData);
                    Helpers.Release(ref _background);
                    Helpers.Release(ref _label);
                    Helpers.Release(ref _image);
                    Helpers.Release(ref _separator);
                    Helpers.Release(ref _action);
                    Helpers.Release(ref _buttonGrid);
                    Helpers.Release(ref _button);
                }
            }
        }

        #region IDispose implementation
        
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

        private readonly Disposer _disposer = new Disposer();

        /// <summary>
        /// Releases owned views and collections, including every registered node type, only when
        /// _disposer.Dispose returns true.
        /// </summary>
        public void Dispose()
        {
            if (!_disposer.Dispose(this))
            {
                return;
            }
            Helpers.Release(ref _miriTroObjectMembers);
            Helpers.Release(ref _emptyLabel);
            Helpers.Release(ref _contentPanel);
            Helpers.Release(ref _clearFilterButton);
            Helpers.Release(ref _treeNodeCache);
            Helpers.Release(ref _currentTreeNodes);
            Helpers.Release(ref _disposableItems);
            Helpers.ReleaseAll(ref _miriTroTreeNodes);

            // Handlers are detached before each control is released, so those controls no longer
            // hold references to this view.
            if (_listView != null)
            {
                _listView.ItemTapped -= MiriTroListView_ItemTapped;
                Helpers.Release(ref _listView);
            }

            if (_filterTextBox != null)
            {
                _filterTextBox.TextChanged -= OnFilterTextBox_TextChanged;
                Helpers.Release(ref _filterTextBox);
            }

            if (_treeNodePathPanel != null)
            {
                _treeNodePathPanel.OnClick -= TreeNodePathPanel_OnClick;
                Helpers.Release(ref _treeNodePathPanel);
            }
        } 
        #endregion
    }
}

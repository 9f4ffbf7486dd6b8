/*
 * Shows a list popup and returns the item the user picks, or null on cancel. The constructor
 * builds a four-row grid: a title, an optional filter box with a clear button, the item list, and
 * a Cancel button. ShowAsync hands the grid to PopupManager and then waits on a
 * TaskCompletionSource that only OnDisappearing, the callback it passes along, completes. A row
 * tap or Cancel stores the choice in _selectedItem and asks PopupManager to close the popup.
 * Filter text re-filters the cached item list by display text, and Dispose detaches handlers and
 * disposes the controls and the registered row views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.UI.Objects;
using MiriTro.Utilities;
using Xamarin.Forms;

namespace MiriTro.UI.Popups
{
    public class ItemPickerPopup : IDisposable
    {
        Grid _grid;
        CollectionView _collectionView;
        MiriTroEntry _filterEntry;
        MiriTroButton _clearFilterButton;
        readonly string _accessibilityItemText;
        /// <summary>
        /// Full item list copied from the constructor argument; ApplyFilter always filters this
        /// copy, so clearing the filter brings back every item.
        /// </summary>
        List<PickerItem> _items;
        MiriTroButton _cancelButton;
        /// <summary>
        /// Result of the popup: the tapped item, or null after Cancel. ShowAsync reads it once the
        /// close task completes.
        /// </summary>
        PickerItem _selectedItem;
        DisposableItems _disposableItems = new DisposableItems();

        /// <summary>
        /// Completed by OnDisappearing; ShowAsync awaits it, so ShowAsync returns only after the
        /// popup has gone, not as soon as it is shown.
        /// </summary>
        readonly TaskCompletionSource<object> _closePopupTask = new TaskCompletionSource<object>();

        public ItemPickerPopup(string title, string accessibilityItemText, IEnumerable<PickerItem> items, bool showSearchBox)
        {
            _accessibilityItemText = accessibilityItemText;
            _items = items.ToList();

            _grid = new Grid()
            {
                Padding = new Thickness(10, 15),
                ColumnSpacing = 10
            };

            // Row 0 holds the title, row 1 the filter bar, row 2 the list (which takes the
            // remaining height) and row 3 the Cancel button.
            _grid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            _grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            _grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var box = new MiriTroRoundedBox
            {
                BackgroundColor = ThemeManager.Current.FormBackgroundColor,
                CornerRadius = 5
            };
            // The rounded box spans all four rows as the popup background; it is added first, so
            // later children are drawn over it.
            Grid.SetRowSpan(box, 4);

            _grid.Children.Add(box);

            var label = new Label()
            {
                Text = string.IsNullOrWhiteSpace(title) ? LocalizationManager.t("Select Value") : title,
                Margin = new Thickness(0, 6, 0, 0),
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HeightRequest = 30
            };

            AccessibilityManager.Accessibility(label)?.Set()?.ControlType(AccessibleControlTypes.Label);
            // The title label gets no SetRow call, so it stays in row 0.
            _grid.Children.Add(label);

            _filterEntry = new MiriTroEntry()
            {
                Placeholder = LocalizationManager.t("Filter"),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            _filterEntry.TextChanged += OnFilterEntryTextChanged;

            _clearFilterButton = new MiriTroButton()
            {
                ImageSource = ImageSource.FromFile("CircleXBlue.png"),
                ToolTipText = LocalizationManager.t("Clear filter")
            };

            _clearFilterButton.SetSinglePressed(OnClearFilter);

            // When showSearchBox is false the filter bar is hidden but still built, and the list
            // then shows every item.
            var filterLayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, 0),
                HeightRequest = 40,
                Spacing = 5,
                IsVisible = showSearchBox,
                Children =
                {
                    _filterEntry,
                    _clearFilterButton
                }
            };

            Grid.SetRow(filterLayout, 1);
            _grid.Children.Add(filterLayout);

            _collectionView = new CollectionView()
            {
                Margin = new Thickness(10, 0),
                BackgroundColor = ThemeManager.Current.FormBackgroundColor,
                ItemTemplate = new DataTemplate(CreatePickerRowView),
                ItemsSource = items,
            };

            // The first item marked Selected, if any, is scrolled into view without animation, so
            // the popup opens at the current choice.
            var selectedItem = items.Where(i => i.Selected).FirstOrDefault();

            if (selectedItem != null && items.Contains(selectedItem))
            {
                _collectionView.ScrollTo(selectedItem, animate: false);
            }

            Grid.SetRow(_collectionView, 2);
            _grid.Children.Add(_collectionView);

            _cancelButton = new MiriTroButton()
            {
                Text = LocalizationManager.t("Cancel"),
                Margin = new Thickness(10),
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            _cancelButton.Clicked += OnCancelButtonClicked;

            Grid.SetRow(_cancelButton, 3);
            _grid.Children.Add(_cancelButton);
        }

        /// <summary>
        /// Row factory for the DataTemplate; every row it creates is added to _disposableItems, so
        /// Dispose can dispose the rows together with the popup.
        /// </summary>
        PickerRowView CreatePickerRowView()
        {
            return _disposableItems.Add(new PickerRowView(this));
        }

        void OnClearFilter(object sender)
        {
            _filterEntry.Text = "";
        }

        void OnCancelButtonClicked(object sender, EventArgs e)
        {
            // Cancel goes through the same path as a row tap, with null as the result.
            OnSelected(null);
        }

        void OnFilterEntryTextChanged(object sender, EventArgs e)
        {
            ApplyFilter();
        }

        public async Task<PickerItem> ShowAsync()
        {
            // The first await finishes once the popup has been shown; the second waits until
            // OnDisappearing completes the task.
            await PopupManager.ShowPopupAsync(_grid, OnDisappearing);
            await _closePopupTask.Task;
            return _selectedItem;
        }

        void OnDisappearing()
        {
            _closePopupTask.SetResult(null);
        }

        /// <summary>
        /// Stores the choice before asking PopupManager to close the popup.
        /// </summary>
        async void OnSelected(PickerItem item)
        {
            _selectedItem = item;
            await PopupManager.ClosePopupAsync();
        }

        void ApplyFilter()
        {
            try
            {
                if (_items == null || _collectionView == null || _filterEntry == null)
                    return;

                List<PickerItem> filteredItems = _items;

                // Whitespace-only text counts as no filter. Otherwise matching is a
                // case-insensitive substring test on DisplayText under the current culture: the
                // filter "ab" keeps "Cabin" (IndexOf returns 1) and drops "Basket" (IndexOf
                // returns -1).
                if (!string.IsNullOrWhiteSpace(_filterEntry.Text))
                {
                    filteredItems = _items.Where(i => i.DisplayText.IndexOf(_filterEntry.Text, StringComparison.CurrentCultureIgnoreCase) >= 0)
                        .ToList();
                }

                // Assigning a new list replaces the view's items; an exception thrown while
                // filtering is swallowed, and the previous items stay on screen.
                _collectionView.ItemsSource = filteredItems;
            }
            catch
            {
            }
        }

        public void Dispose()
        {
            if (_filterEntry != null)
            {
                _filterEntry.TextChanged -= OnFilterEntryTextChanged;
                _filterEntry.Dispose();
                _filterEntry = null;
            }

            if (_clearFilterButton != null)
            {
                _clearFilterButton.Dispose();
                _clearFilterButton = null;
            }

            _items = null;
            _collectionView = null;
            _grid = null;

            if (_cancelButton != null)
            {
                _cancelButton.Clicked -= OnCancelButtonClicked;
                _cancelButton.Dispose();
                _cancelButton = null;
            }

            if (_disposableItems != null)
            {
                _disposableItems.Dispose();
                _disposableItems = null;
            }

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// One list row: a label showing an item's display text, which the user can tap to select
        /// that item through the owning popup.
        /// </summary>
        class PickerRowView : MiriTroGesturesContentView, IDisposable
        {
            Label _label;
            ItemPickerPopup _parent;

            public PickerRowView(ItemPickerPopup parent)
            {
                _parent = parent;

                _label = new Label()
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 40
                };

                this.Content = _label;

                this.SetSinglePressed(OnRowClicked);

                AccessibilityManager.Accessibility(this)?.Set()?.ControlType(AccessibleControlTypes.CollectionItem);
            }

            void OnRowClicked(object obj)
            {
                // A tap is ignored when the row has no parent popup or when its binding context is
                // not a PickerItem.
                if (_parent == null)
                    return;

                var item = this.BindingContext as PickerItem;

                if (item == null)
                    return;

                _parent.OnSelected(item);

            }

            protected override void OnDisposed()
            {
                Helpers.Release(ref _parent);
                Helpers.Release(ref _label);
                base.OnDisposed();
            }

            /// <summary>
            /// The row's look follows its binding context, so each change rewrites the label text,
            /// sets bold when the item is marked Selected, and updates the accessibility entry. The
            /// accessibility name is the popup's item text and the value is the display text. A
            /// null or non-PickerItem context clears the text and excludes the row from
            /// accessibility.
            /// </summary>
            protected override void OnBindingContextChanged()
            {
                base.OnBindingContextChanged();

                // A binding change that arrives after disposal is ignored.
                if (IsDisposed)
                    return;

                var item = this.BindingContext as PickerItem;

                if (_label != null)
                {
                    _label.Text = item?.DisplayText;
                    _label.FontAttributes = item?.Selected == true ? FontAttributes.Bold : FontAttributes.None;
                }

                if (item != null)
                {
                    AccessibilityManager.Accessibility(this)?.Set()?.Name(_parent?._accessibilityItemText)?.Value(item?.DisplayText);
                }
                else
                {
                    AccessibilityManager.Accessibility(this)?.Exclude();
                }
            }
        }

    }
}

/*
 * Builds a bottom strip of equal-width buttons, one per ContextMenuInfo, inside a Grid whose
 * background shows through the column gaps as borders. SetContextMenuOptions rebuilds the buttons
 * only when the new sequence differs from the current one, and shows the strip only while it holds
 * options. Each button binds its image and label to its ContextMenuInfo. When pressed, it passes
 * that info's Title to the callback given to the strip's constructor. Clear and Dispose remove the
 * buttons, grid columns and option list together.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MiriTro.Managers;
using MiriTro.UI.Objects;
using Xamarin.Forms;

namespace MiriTro.UI.Navigation
{
    internal class ContextMenuStrip : ContentView, IDisposable
    {
        #region GRAPHICS

        /// <summary>
        /// Requested height of the strip; the constructor applies it but leaves the strip hidden
        /// until options arrive.
        /// </summary>
        private const int STRIP_HEIGHT = 39;
        /// <summary>
        /// Column spacing of the item grid; the gaps expose the grid's border-colored background as
        /// separators between buttons.
        /// </summary>
        private const int BORDER_SIZE = 1;

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Buttons built by CreateBottomContextMenuButton, kept so Clear can dispose each one after
        /// taking them out of the grid.
        /// </summary>
        private readonly List<StripButton> _createdButtons;

        private readonly Grid _itemContainer;

        /// <summary>
        /// Current options in display order; SetContextMenuOptions compares incoming sequences
        /// against it to decide whether a rebuild is needed.
        /// </summary>
        private ObservableCollection<ContextMenuInfo> _contextMenuOptions;
        private Action<string> _callbackAction;

        #endregion

        /// <summary>
        /// One tappable cell of the strip: a highlight bar along the top over a centered
        /// image-and-title row, with a ContextMenuInfo expected as BindingContext.
        /// </summary>
        private class StripButton : ContentView, IDisposable
        {
            #region CONSTANTS
            const double HIGHLIGHT_HEIGHT = 3.5;
            #endregion

            #region PROPERTIES

            private MiriTroGesturesContentView _input;
            private Action<string> _callbackAction;
            private Image _image;

            #endregion

            #region CONSTRUCTOR

            public StripButton(Action<string> callbackAction)
            {
                HorizontalOptions = LayoutOptions.FillAndExpand;
                _callbackAction = callbackAction;

                _image = new Image
                {
                    Margin = new Thickness(0,10),
                    Aspect = Aspect.AspectFit
                };
                // ImageSource here and Title below are bound by path, so they resolve against the
                // ContextMenuInfo set as BindingContext.
                _image.SetBinding(Image.SourceProperty, "ImageSource", BindingMode.Default);

                Label textLabel = new Label
                {
                    TextColor = ThemeManager.Current.ButtomContextMenuTextColor,
                    FontAttributes = FontAttributes.Bold,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 15
                };
                textLabel.SetBinding(Label.TextProperty, "Title", BindingMode.Default);

                _input = new MiriTroGesturesContentView
                {
                    Content = new Grid
                    {
                        Children =
                        {
                            new BoxView
                            {
                                // Neither grid child sets a row, so both share row 0 and the bar
                                // overlays the top edge of the cell instead of pushing the content
                                // down.
                                HeightRequest = HIGHLIGHT_HEIGHT,
                                VerticalOptions = LayoutOptions.Start,
                                BackgroundColor = ThemeManager.Current.ButtomContextMenuBackgroundColorHighlight
                            },
                            new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalOptions = LayoutOptions.Center,
                                Orientation = StackOrientation.Horizontal,
                                Spacing = 4,
                                Children =
                                {
                                    _image,textLabel
                                }
                            }
                        },
                        BackgroundColor = ThemeManager.Current.ButtomContextMenuBackgroundColor
                    }
                };

                _input.SetSinglePressed(OnSinglePressed);
                Content = _input;

                this.Accessibility()?.Set()?.ControlType(AccessibleControlTypes.ContextStripButton);
            }

            private ContextMenuInfo GetContextMenuInfo()
            {
                return this.BindingContext as ContextMenuInfo;
            }

            protected override void OnBindingContextChanged()
            {
                base.OnBindingContextChanged();

                // Skips the accessibility update once the button has been disposed.
                if (_disposer.IsDisposed)
                {
                    return;
                }

                UpdateAccessiblity();
            }

            private void UpdateAccessiblity()
            {
                ContextMenuInfo info = GetContextMenuInfo();

                if (info == null)
                {
                    return;
                }

                // The accessible name is the same Title string that the callback receives on
                // press.
                this.Accessibility()?.Set()?.Name(info.Title);
            }

            #endregion

            private void OnSinglePressed(object obj)
            {
                ContextMenuInfo info = GetContextMenuInfo();

                if (info == null)
                {
                    return;
                }

                // Sends the title rather than the ContextMenuInfo, so the receiver identifies the
                // action by its text; two options with the same title look identical to it.
                _callbackAction?.Invoke(info.Title);
            }

            #region IDISPOSABLE
            private readonly MiriTro.Utilities.Disposer _disposer = new MiriTro.Utilities.Disposer();

            public void Dispose()
            {
                // Release only happens when the disposer accepts this call.
                if (!_disposer.Dispose(this))
                {
                    return;
                }

                MiriTro.Utilities.Helpers.Release(ref _callbackAction);
                MiriTro.Utilities.Helpers.Release(ref _input);
                MiriTro.Utilities.Helpers.Release(ref _image);
            }

            #endregion
        }

        #region CONSTRUCTOR

        public ContextMenuStrip(Action<string> callbackAction)
        {
            _createdButtons = new List<StripButton>();
            _contextMenuOptions = new ObservableCollection<ContextMenuInfo>();
            _callbackAction = callbackAction;

            IsVisible = false;
            HeightRequest = STRIP_HEIGHT;

            _itemContainer = new Grid
            {
                ColumnSpacing = BORDER_SIZE,
                BackgroundColor = ThemeManager.Current.ButtomContextMenuBorderColor,
                Padding = new Thickness(1)
            };

            Content = _itemContainer;
        }

        #endregion

        /// <summary>
        /// Menu contextual de la parte inferior de la pantalla, muestra una accion cuando se toca
        /// </summary>
        /// <param name="contextMenuInfo"></param>
        private void CreateBottomContextMenuButton(ContextMenuInfo contextMenuInfo)
        {
            _contextMenuOptions.Add(contextMenuInfo);

            StripButton tmp = new StripButton(_callbackAction)
            {
                BindingContext = contextMenuInfo
            };
            // The column index comes from the count before the new definition is added. For the
            // third option Count is 2, so the button goes in column 2, and the definition added
            // next makes three equal columns.
            Grid.SetColumn(tmp, _itemContainer.ColumnDefinitions.Count);
            _createdButtons.Add(tmp);

            _itemContainer.ColumnDefinitions.Add(new ColumnDefinition());
            _itemContainer.Children.Add(tmp);
        }

        public void Dispose()
        {
            // Buttons keep their own reference to the callback until Clear disposes them.
            _callbackAction = null;
            Clear();

            GC.SuppressFinalize(this);
        }

        /// <returns>Regresa true si el menu tiene contenido (visible), false en caso contrario</returns>
        public bool SetContextMenuOptions(IEnumerable<ContextMenuInfo> contextMenuInfos)
        {
            // Null is compared as an empty list. Passing options equal to the current ones skips
            // the rebuild and only recomputes visibility. Passing null or an empty list while
            // options exist clears every button.
            if (!_contextMenuOptions.SequenceEqual(contextMenuInfos ?? Enumerable.Empty<ContextMenuInfo>()))
            {
                Clear();

                if (contextMenuInfos != null &&
                    contextMenuInfos.Any())
                {
                    foreach (ContextMenuInfo contextMenuInfo in contextMenuInfos)
                    {
                        CreateBottomContextMenuButton(contextMenuInfo);
                    }
                }
            }

            // An empty result hides the strip and returns false.
            this.IsVisible = _contextMenuOptions.Count > 0;
            return IsVisible;
        }

        private void Clear()
        {
            _contextMenuOptions.Clear();
            _itemContainer.Children.Clear();
            _itemContainer.ColumnDefinitions.Clear();

            // Buttons are disposed only after the grid's children and columns are removed, so no
            // disposed button remains in the layout.
            foreach (StripButton button in _createdButtons)
            {
                button?.Dispose();
            }

            _createdButtons.Clear();
        }
    }
}

/*
 * Lays views out as a vertical stack of Grid rows. AddObject gives each view its own column in the
 * current row, and starts a fresh row first when the object asks for a new line, is a group box or
 * scrollable, or follows a lone scrollable view. Commit sets the pending row's height and padding,
 * appends it to the target layout and opens the next row through NewRow. A group-box state carries
 * across rows, so rows after a group-box header are indented until an object marked NotInGroupBox
 * arrives. Dispose commits the final row with its bottom padding.
 */
using System;
using Xamarin.Forms;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.UI.Navigation;
using MiriTro.UI.Objects;

namespace MiriTro.UI.Factory
{
    /// <summary>
    /// Builds Grid rows of views into an MiriTroStackLayout. Each view gets its own column, the row
    /// height follows the tallest fixed-height view, and padding depends on the row's position and
    /// on group boxes. Dispose commits the last row.
    /// </summary>
    internal class MiriTroStackLayoutRowFactory : IDisposable
    {
        //*******************************************************************
        #region Members
        private double _maxHeight;
        /// <summary>
        /// Starts as CustomFixed for each row and becomes AutoStretch when a view without a height
        /// asks to stretch, which makes the whole row fill and expand.
        /// </summary>
        private VerticalSizings _verticalSizing;
        private MiriTroStackLayout _miriTroStackLayout;
        /// <summary>
        /// One-based number of the current row; only row 1 gets top padding.
        /// </summary>
        private int _rowCount;
        private Grid _row;
        private GroupBoxStates _groupBoxState;
        #endregion
        //*******************************************************************
        #region Setup
        public MiriTroStackLayoutRowFactory(MiriTroStackLayout miriTroStackLayout)
        {
            _miriTroStackLayout = miriTroStackLayout;
            // Opening row 1 here keeps _row non-null for the first AddObject and
            // ShouldStartNewLine.
            NewRow();
        }
        #endregion
        //*******************************************************************
        #region Public Methods
        public void AddObject(IMiriTroViewObject miriTroObject)
        {
            // Objects that are not Views are dropped without starting a row or column.
            if (!(miriTroObject is View view))
                return;

            if (ShouldStartNewLine(miriTroObject))
                Commit(false);

            double height = miriTroObject.MiriTroObjectMembers.Height ?? 0;

            // A null or 0 member height falls back to CalcDefaultHeight; if that also returns
            // null, the height stays 0.
            if (height == 0)
                height = miriTroObject.CalcDefaultHeight() ?? height;

            if (height > 0)
            {
                // Views of height 30 and 44 give a 44-high row, with each fixed view centered
                // vertically inside it.
                _maxHeight = Math.Max(_maxHeight, height);
                view.VerticalOptions = LayoutOptions.Center;
                view.HeightRequest = height;
            }
            else if (miriTroObject.MiriTroObjectMembers.VerticalSizing == VerticalSizings.AutoStretch)
            {
                _verticalSizing = VerticalSizings.AutoStretch;
            }

            if (miriTroObject.MiriTroObjectMembers.HorizontalSizing == HorizontalSizings.AutoStretch)
            {
                if (ServerFeaturesManager.AUTO_STRETCH_PERCENTAGES.Supports())
                {
                    // Width becomes a star weight of at least 1: widths 2 and 3 split the space
                    // 2:3, and a width of 0 counts as 1*.
                    DefineNewColumn(new GridLength(Math.Max(1, miriTroObject.MiriTroObjectMembers.Width), GridUnitType.Star));
                }
                else
                {
                    DefineNewColumn(GridLength.Star);
                }
            }
            else
            {
                // Non-stretching views get an absolute column of exactly their Width.
                DefineNewColumn(new GridLength(miriTroObject.MiriTroObjectMembers.Width, GridUnitType.Absolute));
            }

            ProcessGroupBox(miriTroObject);
            // AddView puts the view in the last defined column, so DefineNewColumn must run before
            // it.
            AddView(view);
        }

        private void ProcessGroupBox(IMiriTroViewObject miriTroObject)
        {
            if(miriTroObject is MiriTroGroupBox)
            {
                // Header state lasts only until this row commits; Commit then turns it into Child
                // so the rows that follow get the deeper indent.
                _groupBoxState = GroupBoxStates.Header;
                return;
            }

            if (miriTroObject.MiriTroObjectMembers.NotInGroupBox)
                _groupBoxState = GroupBoxStates.None;
        }

        private bool ShouldStartNewLine(IMiriTroObject miriTroObject)
        {
            if (miriTroObject.MiriTroObjectMembers.NewLine)
                return true;

            //Always put GroupBoxes on a new row
            if (miriTroObject is MiriTroGroupBox)
                return true;

            //Always put scrollable objects on a new row
            if (miriTroObject is IMiriTroScrollableView)
                return true;

            //Always put a scrollable object after another object on a new row
            if (_row.Children.Count == 1 && _row.Children[0] is IMiriTroScrollableView)
                return true;

            return false;
        }

        private void Commit(bool last)
        {
            // An empty row is never appended, so a Dispose with no objects adds nothing.
            if (!HasCommitPending())
                return;

            //Apply the largest height to all items in the stack
            //unless we have an auto-sized item
            if (_verticalSizing == VerticalSizings.AutoStretch)
            {
                _row.VerticalOptions = LayoutOptions.FillAndExpand;
            }
            else if (_maxHeight > 0)
            {
                _row.HeightRequest = _maxHeight;
            }

            var thickness = new Thickness(0, 0, 0, 0);
            bool miriTroItemsViewRow = IsMiriTroItemsViewRow();

            // A row whose only child is an items view keeps zero padding on every side.
            if (!miriTroItemsViewRow)
            {
                if (_rowCount == 1)
                 thickness.Top = 10;

                // Rows inside a group box are indented 25 instead of 15.
                thickness.Left = _groupBoxState == GroupBoxStates.Child ? 25 : 15;
                thickness.Right = 15;

                if (last)
                    thickness.Bottom = 10;
            }
            
            _row.Padding = thickness;

            _miriTroStackLayout.Children.Add(_row);
            // The new row is opened before the Header-to-Child switch, so the header's own row
            // keeps the 15 indent.
            NewRow();

            if (_groupBoxState == GroupBoxStates.Header)
                _groupBoxState = GroupBoxStates.Child;
        }

        private bool HasCommitPending()
        {
            return _row?.Children?.Count > 0;
        }

        private bool IsMiriTroItemsViewRow()
        {
            return _row.Children.Count == 1 && _row.Children[0] is IMiriTroItemsView;
        }

        enum GroupBoxStates
        {
            None,
            Header,
            Child
        }
        #endregion
        //*******************************************************************
        #region Private Methods
        private void NewRow()
        {
            var newRow = new Grid();
            var newRowCount = _rowCount + 1;
            _row = newRow;
            _maxHeight = 0;
            _verticalSizing = VerticalSizings.CustomFixed;
            _rowCount = newRowCount;
        }

        private void DefineNewColumn(GridLength width)
        {
            _row.ColumnDefinitions.Add(
                    new ColumnDefinition()
                    {
                        Width = width
                    }
                );
        }

        private void AddView(View view)
        {
            _row.Children.Add(view, _row.ColumnDefinitions.Count - 1, 0);
        }

        public void Dispose()
        {
            // A null layout marks the factory as disposed, which makes a second Dispose a no-op.
            if (_miriTroStackLayout == null)
                return;

            Commit(true);
            _miriTroStackLayout = null;
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}

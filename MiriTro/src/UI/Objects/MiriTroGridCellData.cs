/*
 * Holds the value of one grid cell. Each cell passes its raw value to the shared formatting base
 * along with its column's text style, and keeps the template, column and position it came from.
 * Data-only cells take their format, conversion type, masking and translation from the template's
 * data-only column list. Visible cells index the template's displayed column list and let
 * subclasses pass formatting explicitly. Both clickability and equality mix cell state with
 * template and column state.
 */
using System;
using Xamarin.Forms;
using System.Diagnostics;
using MiriTro.Enumerations;
using MiriTro.ServerModels;
using MiriTro.Managers;

namespace MiriTro.UI.Objects
{
    public abstract class MiriTroGridCellData : Utilities.ExtendedFormat
    {
        public MiriTroGridTemplate GridTemplate { get; private set; }
        public MiriTroGridColumn GridColumn { get; }
        public int ColumnIndex { get; set; }

        protected MiriTroGridCellData(MiriTroGridTemplate gridTemplate, object value, int columnIndex, MiriTroGridColumn gridColumn, string format, Type valueType, bool isMasked, bool translate)
            : base(value, gridColumn.Style, format, valueType, isMasked, translate)
        {
            GridTemplate = gridTemplate;
            GridColumn = gridColumn;
            ColumnIndex = columnIndex;
        }

        /// <summary>
        /// A cell counts as empty only when its value's text is null, empty or whitespace and it
        /// also has no image, so a cell that shows only an image is not empty.
        /// </summary>
        public bool IsEmpty() => string.IsNullOrWhiteSpace(Value?.ToString()) && ImageSource == null;

        protected override string DebuggerDisplay => Utilities.Helpers.ConcatNonWhiteSpaceStrings(": ", GridColumn.MiriTroObjectMembers.Name, base.DebuggerDisplay);

        /// <summary>
        /// Clicks need an enabled cell, a template that is not read-only (a header template always
        /// is) and a column that declares a Click event.
        /// </summary>
        public virtual bool CanClick => IsEnabled && !GridTemplate.IsReadOnly && GridColumn.MiriTroObjectMembers.ContainsEvent(EventTypes.Click);

        /// <summary>
        /// Equality requires the base value match and the other object to be a grid cell with the
        /// same template, column and clickability.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj)) return false;

            var other = obj as MiriTroGridCellData;
            if (other == null) return false;

            if (CanClick != other.CanClick) return false;
            if (GridTemplate != other.GridTemplate) return false;
            if (ColumnIndex != other.ColumnIndex) return false;
            if (GridColumn != other.GridColumn) return false;

            return true;
        }

        /// <summary>
        /// Mixes the base hash with the column index, which is one of the fields Equals compares.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(base.GetHashCode(), ColumnIndex);
    }

    public class MiriTroGridDataOnlyCellData : MiriTroGridCellData
    {
        /// <summary>
        /// columnIndex must be a valid position in the template's DataOnlyColumns list, or the list
        /// indexer throws before the base constructor runs.
        /// </summary>
        public MiriTroGridDataOnlyCellData(MiriTroGridTemplate gridTemplate, int columnIndex, object value) : base(gridTemplate,
            value, columnIndex, gridTemplate.DataOnlyColumns[columnIndex], gridTemplate.DataOnlyColumns[columnIndex].Format,
            gridTemplate.DataOnlyColumns[columnIndex].ColumnConvertType, gridTemplate.DataOnlyColumns[columnIndex].IsPermissionMasked(),
            gridTemplate.DataOnlyColumns[columnIndex].HasTranslateTag())
        {
        }
    }

    public abstract class MiriTroGridVisibleCellData : MiriTroGridCellData
    {
        protected MiriTroGridVisibleCellData(MiriTroGridTemplate gridTemplate, object value, int columnIndex,
            string format = null, Type valueType = null, bool isMasked = false, bool translate = false) : base(gridTemplate, value, columnIndex, gridTemplate.Columns[columnIndex], format, valueType, isMasked, translate)
        {
        }
    }
}

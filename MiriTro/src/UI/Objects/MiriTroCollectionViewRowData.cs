/*
 * Holds one collection view row's state and compares rows by value. Equality checks the item ID,
 * bound data, selection, text and divider styles, context color and group-footer flag, and the
 * hash combines the same seven values. Context menu items are filtered per row through the virtual
 * ResolveRowContextMenuItem, which derived rows can override.
 */
using System.Collections.Generic;
using MiriTro.Managers;
using MiriTro.ServerModels;
using Xamarin.Forms;

namespace MiriTro.UI.Objects
{
    public abstract class MiriTroCollectionViewRowData
    {
        public DataID ItemID { get; set; }

        public bool Selected { get; set; }
    
        /// <summary>
        /// Style and DividerStyle start as new instances, so they are null only if set to null.
        /// </summary>
        public TextStyle Style { get; set; } = new TextStyle();

        public DividerStyle DividerStyle { get; set; } = new DividerStyle();

        public object BoundData { get; set; }

        /// <summary>
        /// Defaults from whichever theme is current when the row is constructed.
        /// </summary>
        public Color ContextColor { get; set; } = ThemeManager.Current.ContextButtonBackgroundColor;

        public bool ShowGroupFooter { get; set; }


        public IEnumerable<IMiriTroContextMenuItem> ResolveRowContextMenuItems(MiriTroContextMenuItemCollection contextMenuItems)
        {

            // Each entry is cast to the concrete MiriTroContextMenuItem type, so any other
            // implementation in the collection throws an InvalidCastException. The sequence is
            // lazy and is filtered anew on every enumeration.
            foreach (MiriTroContextMenuItem miriTroContextMenuItem in contextMenuItems)
            {
                var item = ResolveRowContextMenuItem(miriTroContextMenuItem);
                if (item != null)
                {
                    yield return item;
                }                   

            }
        }

        /// <summary>
        /// The base rule keeps only non-null, visible items; an override can return null to drop an
        /// item or return a different item in its place.
        /// </summary>
        protected virtual IMiriTroContextMenuItem ResolveRowContextMenuItem(IMiriTroContextMenuItem miriTroContextMenuItem)
        {
            if (miriTroContextMenuItem == null || !miriTroContextMenuItem.IsVisible)
            {
                return null;
            }
            return miriTroContextMenuItem;
        }

     
        public override bool Equals(object obj)
        {
            // Any row of this type or a derived type can compare equal, so two different
            // subclasses with matching fields are equal.
            if (!(obj is MiriTroCollectionViewRowData rowData)) return false;
          
            if (!(this.ItemID.Equals(rowData.ItemID)))
            {
                return false;
            }

            // For Style and DividerStyle below, the comparison is skipped when this row's value is
            // null, so a null there matches any value on the other row.
            if (!object.Equals(this.BoundData, rowData.BoundData))
            {
                return false;
            }

            if (this.Selected != rowData.Selected)
            {
                return false;
            }

           


            if (this.Style?.Equals(rowData.Style) == false)
            {
                return false;
            }

           
            if (this.DividerStyle?.Equals(rowData.DividerStyle) == false)
            {
                return false;
            }

            if (this.ContextColor != rowData.ContextColor)
            {
                return false;
            }

            if (this.ShowGroupFooter != rowData.ShowGroupFooter)
            {
                return false;
            }


            return true;
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(
                this.ItemID,
                this.Selected,
                this.BoundData,
                this.Style,
                this.DividerStyle,
                this.ContextColor,
                this.ShowGroupFooter);
        }
    }
}

/*
 * List of context menu items that can tell whether at least one item is visible; an empty list
 * reports false.
 */
using System.Collections.Generic;
using System.Linq;

namespace MiriTro.UI.Objects
{
    public class MiriTroContextMenuItemCollection : List<MiriTroContextMenuItem>
    {
        public bool HasAnyVisible()
        {
            if (Count == 0)
            {
                return false;
            }
            return this.Where(item => item.IsVisible).Any();
        }
    }
}

/*
 * Grouping row that enumerates its rows and exposes them as the ChildItems list.
 */
using System.Collections.Generic;

namespace MiriTro.UI.Objects
{
    public interface IMiriTroCollectionViewGroupingRowData : IEnumerable<MiriTroCollectionViewRowData>
    {
        List<MiriTroCollectionViewRowData> ChildItems { get; }
    }
}

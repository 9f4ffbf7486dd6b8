/*
 * Object that exposes the DataID of its selected item.
 */
using MiriTro.ServerModels;

namespace MiriTro.Interfaces
{
    public interface IMiriTroObjectSelectableItemID : IMiriTroObject
    {
        DataID SelectedItemID { get; }
    }
}

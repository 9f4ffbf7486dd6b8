/*
 * Collection view that combines the items, scrolling, view and selectable-ID contracts and adds
 * row count and selection by index or by item. The generic form adds items of a given
 * MiriTroCollectionViewRowData subtype.
 */
using MiriTro.Interfaces;

namespace MiriTro.UI.Objects
{
    public interface IMiriTroCollectionView : IMiriTroItemsView, IMiriTroScrollableView, IMiriTroViewObject, IMiriTroObjectSelectableItemID
    {
        int RowCount { get; }

        int SelectedIndex { get; set; }

        MiriTroCollectionViewRowData SelectedItem { get; }
    }

    public interface IMiriTroCollectionView<TRowData> : IMiriTroCollectionView
        where TRowData : MiriTroCollectionViewRowData
    {
        void AddItem(TRowData item);
    }
}

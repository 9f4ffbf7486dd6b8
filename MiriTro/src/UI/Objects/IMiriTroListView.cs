/*
 * A list view whose collection rows are MiriTroListView.MainRowData.
 */
namespace MiriTro.UI.Objects
{
    public interface IMiriTroListView : IMiriTroCollectionView<MiriTroListView.MainRowData>
    {
    }
}

namespace MiriTro.Interfaces
{
    /// <summary>
    /// A view of selectable items.
    /// </summary>
    public interface IMiriTroItemsView : IMiriTroViewObject, IMiriTroObjectSelectableItemID
    {
    }

    /// <summary>
    /// A view that scrolls its own content.
    /// </summary>
    public interface IMiriTroScrollableView : IMiriTroViewObject
    {
    }
}

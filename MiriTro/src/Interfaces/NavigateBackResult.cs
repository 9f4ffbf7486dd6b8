/*
 * Outcomes of a back press; None is zero and the default.
 */
namespace MiriTro.Interfaces
{
    public enum NavigateBackResult
    {
        None = 0,
        PopupClosed = 1,
        FormClosed = 2,
        TreeViewNavigated = 3,
        Cancel = 4
    }
}

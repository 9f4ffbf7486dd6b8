/*
 * Visible, Hidden or Collapsed; Visible is zero and the default.
 */
namespace MiriTro.Utilities
{
    public enum Visiblities
    {
        Visible = 0,
        Hidden = 1,
        Collapsed = 2
    }
}

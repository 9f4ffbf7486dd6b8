/*
 * Hover states: Entered is zero and the default, Exited is one.
 */
namespace MiriTro.XCT.Effects
{
    public enum HoverStatus
    {
        Entered = 0,
        Exited = 1
    }
}

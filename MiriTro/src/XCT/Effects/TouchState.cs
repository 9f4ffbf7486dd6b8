/*
 * Touch state is Normal, which is zero and the default, or Pressed.
 */
namespace MiriTro.XCT.Effects
{
    public enum TouchState
    {
        Normal = 0,
        Pressed = 1
    }
}

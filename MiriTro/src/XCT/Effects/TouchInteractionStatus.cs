/*
 * Touch interaction is Started, which is zero and the default, or Completed.
 */
namespace MiriTro.XCT.Effects
{
    public enum TouchInteractionStatus
    {
        Started = 0,
        Completed = 1
    }
}

/*
 * Touch status adds Canceled, at two, to Started and Completed.
 */
namespace MiriTro.XCT.Effects
{
    public enum TouchStatus
    {
        Started = 0,
        Completed = 1,
        Canceled = 2
    }
}

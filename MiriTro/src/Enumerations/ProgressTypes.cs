/*
 * Progress display choices; None is zero and the default.
 */
namespace MiriTro.Enumerations
{
    public enum ProgressTypes
    {
        None = 0,
        Show = 1,
        Delayed = 2
    }
}

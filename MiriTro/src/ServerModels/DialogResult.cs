/*
 * Dialog outcomes with explicit codes listed out of numeric order; None is zero.
 */
namespace MiriTro.ServerModels
{
    public enum DialogResult
    {
        Abort = 3,
        Cancel = 2,
        Ignore = 5,
        No = 7,
        None = 0,
        OK = 1,
        Retry = 4,
        Yes = 6
    }
}

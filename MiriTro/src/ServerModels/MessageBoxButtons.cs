/*
 * Button sets for a message box; OK alone is zero.
 */
namespace MiriTro.ServerModels
{
    public enum MessageBoxButtons
    {
        OK = 0,
        OKCancel = 1,
        AbortRetryIgnore = 2,
        YesNoCancel = 3,
        YesNo = 4,
        RetryCancel = 5
    }
}

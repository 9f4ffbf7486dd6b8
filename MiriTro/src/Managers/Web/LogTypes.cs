/*
 * OAuth is zero, so default(LogTypes) is OAuth, not None.
 */
namespace MiriTro.Managers.Web
{
    public enum LogTypes
    {
        OAuth,
        None
    }
}

/*
 * Form outcomes; Undefined comes first, so it is zero and the default.
 */
namespace MiriTro.Managers
{
    public enum FormResults
    {
        Undefined,
        Closed,
        Cancelled
    }
}

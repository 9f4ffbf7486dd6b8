/*
 * Badge display rules; Always is zero and thus the default.
 */
namespace MiriTro.UI.Objects
{
    public enum BadgeVisibilities
    {
        Always = 0,
        Auto = 1,
        Never = 2
    }
}

/*
 * Three horizontal sizing modes; AutoFixed is zero and thus the default.
 */
namespace MiriTro.Enumerations
{
    public enum HorizontalSizings
    {
        AutoFixed = 0,

        AutoStretch = 1,

        CustomFixed = 2
    }
}

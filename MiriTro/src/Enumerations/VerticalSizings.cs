/*
 * Vertical sizing modes that match HorizontalSizings value for value.
 */
namespace MiriTro.Enumerations
{
    public enum VerticalSizings
    {
        AutoFixed = 0,

        AutoStretch = 1,

        CustomFixed = 2
    }
}

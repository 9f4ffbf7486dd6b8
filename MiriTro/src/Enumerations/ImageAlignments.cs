/*
 * Five image alignments numbered 0 to 4; Left is the default.
 */
namespace MiriTro.Enumerations
{
    public enum ImageAlignments
    {
        Left = 0,
        Right = 1,
        Center = 2,
        TopLeft = 3,
        BottomCenter = 4
    }
}

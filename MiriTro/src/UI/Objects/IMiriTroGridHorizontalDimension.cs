/*
 * Grid width together with a HorizontalSizings mode.
 */
using MiriTro.Enumerations;

namespace MiriTro.UI.Objects
{
    public interface IMiriTroGridHorizontalDimension
    {
        int Width { get; }

        HorizontalSizings HorizontalSizing { get; }
    }
}

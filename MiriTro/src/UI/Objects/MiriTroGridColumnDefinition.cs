/*
 * Width and sizing mode of one column band, created by a template for each header column.
 */
using MiriTro.Enumerations;

namespace MiriTro.UI.Objects
{
    public class MiriTroGridColumnDefinition : IMiriTroGridHorizontalDimension
    {
        public int Width { get; set; }
        public HorizontalSizings HorizontalSizing { get; set; }
    }
}

/*
 * Template for a grid's header rows; it is always read-only, so its cells never allow clicks.
 */
namespace MiriTro.UI.Objects
{
    public class MiriTroGridHeaderTemplate : MiriTroGridTemplate
    {
        public override bool IsReadOnly => true;

        public MiriTroGridHeaderTemplate(MiriTroGrid grid) : base(grid)
        {
        }
    }
}

/*
 * Header cell column; it adds nothing and is built exactly like a plain grid column.
 */
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.ServerModels;
using MiriTro.Utilities;

namespace MiriTro.UI.Objects
{
    public class MiriTroGridHeaderColumn : MiriTroGridColumn
    {
        public MiriTroGridHeaderColumn(IMiriTroPanel miriTroPanel, ServerModels.Objects obj) : base(miriTroPanel, obj)
        {
        }
    }
}

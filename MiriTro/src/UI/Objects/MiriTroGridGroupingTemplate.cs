/*
 * Template for grouping rows in a grid. It builds its own members from a server object and picks
 * up the group-by table name from its properties. It then reports that table and a fixed grouping
 * row ID column instead of the panel's table and the base row ID.
 */
using MiriTro.Enumerations;
using MiriTro.ServerModels;
using MiriTro.Utilities;

namespace MiriTro.UI.Objects
{
    public class MiriTroGridGroupingTemplate : MiriTroGridTemplate
    {
        public string GroupByTableName { get; private set; }
        public string DataKeyField { get; private set; }

        public MiriTroGridGroupingTemplate(MiriTroGrid grid, ServerModels.Objects obj) : base(grid, new MiriTroObjectMembers(obj))
        {
        }

        public override void SetUIProperty(ObjectPropertyTypes objectPropertyType, object value)
        {
            // Shared template properties are handled first; only the group-by table name is extra.
            base.SetUIProperty(objectPropertyType, value);

            if (objectPropertyType == ObjectPropertyTypes.GroupByTableName)
            {
                GroupByTableName = (string)value;
            }
        }

        /// <summary>
        /// Null until the GroupByTableName property has been applied.
        /// </summary>
        public override string TableName => GroupByTableName;
        public override string IDColumn => "GRID_GROUPING_ROW_ID";
    }
}

/*
 * Writes a value into one column of a named grid. The column is given in parameter 1 as a plain
 * integer or as a DataID string. Parameter 2 and the value in parameter 3 are handed to the grid
 * unchanged.
 */
using MiriTro.Attributes;
using MiriTro.ServerModels;
using MiriTro.Interfaces;
using MiriTro.UI.Objects;
using MiriTro.Utilities;

namespace MiriTro.Procedures
{
	[Procedure("SetMobileGridColumnValue")]
	public class SetMobileGridColumnValueProcedure : Procedure
	{
		public override bool Execute(IMiriTroEntity sender, EventContext context, ServerModels.Object_Event_Procedures objectProcedure, ProcedureParameters parameters, System.Threading.CancellationToken cancellationToken = default)
		{
			string objectName = parameters.GetParam<string>(0, true);
			string colRef = parameters.GetParam<string>(1, true);
			string columnIndex = parameters.GetParam<string>(2, true);
			object value = parameters.GetParam<object>(3, true);


			var obj = Helpers.FindObject(sender, objectName);

			// A missing object is skipped with success, while an object of another type throws.
			if (obj == null)
				return true;

			if (!(obj is MiriTroGrid grid))
				throw new System.Exception($"Object is not a grid");

			// A numeric string such as "3" is used directly as 3; any other text goes to
			// DataID.Parse, and its ID is used.
			if (!int.TryParse(colRef, out int columnIndexI))
				columnIndexI = DataID.Parse(colRef).ID;

			grid.SetGridColumnValue(columnIndexI, columnIndex, value);

			return true;
		}
	}
}

/*
 * Stores a value in a context variable, whose name comes from parameter 1 and whose value comes
 * from parameter 2. A PlaceholderOp value applies itself to that variable instead of being stored
 * as it is.
 */
using MiriTro.Attributes;
using MiriTro.Managers;
using MiriTro.ServerModels;
using MiriTro.Interfaces;
using MiriTro.UI.Objects;
using MiriTro.Utilities;

namespace MiriTro.Procedures
{
	[Procedure("SetVariableValue")]
	public class SetVariableValueProcedure : Procedure
	{
		public override bool Execute(IMiriTroEntity sender, EventContext context, ServerModels.Object_Event_Procedures objectProcedure, ProcedureParameters parameters, System.Threading.CancellationToken cancellationToken = default)
		{
			string id = parameters.GetParam<string>(1, true);
			object value = parameters.GetParam<object>(2, true);

			// PlaceholderOp.Apply receives the context and the variable name, so the operation
			// decides what ends up stored.
			if (value is PlaceholderOp op)
				op.Apply(context, id);
			else
				context.SetVariable(id, value);

			return true;
		}
	}
}

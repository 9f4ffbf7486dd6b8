/*
 * Refreshes only the first grid on the sender's panel. It stores that grid's ItemID under the
 * "RefreshGridRowItemID" context variable before the refresh starts. The public override delegates
 * to a private overload and always reports success.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiriTro.Attributes;
using MiriTro.Enumerations;
using MiriTro.ServerModels;
using MiriTro.Interfaces;
using MiriTro.Utilities;

namespace MiriTro.Procedures
{
	[Procedure("RefreshGridRow")]
	public class RefreshGridRowProcedure : AsyncProcedure
	{
		public override async ValueTask<bool> ExecuteAsync(IMiriTroEntity sender, EventContext context, Object_Event_Procedures objectProcedure, ProcedureParameters parameters, CancellationToken cancellationToken = default)
		{
			await ExecuteAsync(sender, context);
			return true;
		}

		private async ValueTask ExecuteAsync(IMiriTroEntity sender, EventContext context)
		{

			// These checks end quietly: with no panel, with a form close pending, or with no grid,
			// nothing is refreshed.
			if (sender?.MiriTroPanel == null)
				return;

			if (context.IsCloseFormPending())
				return;

			// Grids are matched by ObjectTypeId against ObjectTypes.Grid, and only the first match
			// in FindObjects order is used.
			var vObj = sender.MiriTroPanel.FindObjects().Where(i => i.MiriTroObjectMembers.ObjectTypeId == (int)ObjectTypes.Grid).FirstOrDefault();

			if (vObj?.ItemID == null)
				return;

			// The variable is set before RefreshObjectsAsync, so the refresh can read which item
			// it concerns.
			context.SetVariable("RefreshGridRowItemID", vObj.ItemID.ID);

			await sender.MiriTroPanel.RefreshObjectsAsync(context, true, new int[] { vObj.MiriTroObjectMembers.ObjectId });
		}

	}
}

/*
 * Refreshes the named objects on the sender's panel, taking a comma-separated list from parameter
 * 2. Empty and whitespace entries are dropped, so "Name, ,Total" yields two names. The procedure
 * always reports success.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiriTro.Attributes;
using MiriTro.Interfaces;
using MiriTro.Utilities;

namespace MiriTro.Procedures
{
	[Procedure("RefreshObjects")]
	public class RefreshObjectsProcedure : AsyncProcedure
	{
		public override async ValueTask<bool> ExecuteAsync(IMiriTroEntity sender, EventContext context, ServerModels.Object_Event_Procedures objectProcedure, ProcedureParameters parameters, CancellationToken cancellationToken = default)
		{
			IEnumerable<string> objectList = parameters.GetParam<string>(2, true).Split(',', System.StringSplitOptions.RemoveEmptyEntries).Where(o => !string.IsNullOrWhiteSpace(o));

			// The refresh runs only when a panel exists, no form close is pending and at least one
			// name remains.
			if (sender?.MiriTroPanel != null)
				if (!context.IsCloseFormPending())
					if (objectList.Any())
						await sender.MiriTroPanel.RefreshObjectsAsync(context, true, objectList.ToArray());

			return true;
		}
	}
}

/*
 * Refreshes the sender's own panel, tagged with the ProcedureRefreshPanel source. It skips the
 * refresh when there is no panel or a form close is pending, and it always returns true.
 */
using System.Threading;
using System.Threading.Tasks;
using MiriTro.Attributes;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.Utilities;

namespace MiriTro.Procedures
{
	[Procedure("RefreshPanel")]
	public class RefreshPanelProcedure : AsyncProcedure
	{
		public override async ValueTask<bool> ExecuteAsync(IMiriTroEntity sender, EventContext context, ServerModels.Object_Event_Procedures objectProcedure, ProcedureParameters parameters, CancellationToken cancellationToken = default)
		{
			if (sender?.MiriTroPanel != null)
				if (!context.IsCloseFormPending())
					await sender.MiriTroPanel.RefreshAsync(context, PanelLoadingSources.ProcedureRefreshPanel, true);

			return true;
		}
	}
}

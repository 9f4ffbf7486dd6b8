/*
 * Refreshes panels of the sender's form by index, from the list in parameter 1, which is optional
 * and defaults to null. The procedure always returns true.
 */
using System.Threading;
using System.Threading.Tasks;
using MiriTro.Attributes;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.Utilities;

namespace MiriTro.Procedures
{
	[Procedure("RefreshPanelByIndex")]
	public class RefreshPanelByIndexProcedure : AsyncProcedure
	{
		public override async ValueTask<bool> ExecuteAsync(IMiriTroEntity sender, EventContext context, ServerModels.Object_Event_Procedures objectProcedure, ProcedureParameters parameters, CancellationToken cancellationToken = default)
		{
			// Parameter 1 is a list string parsed by Helpers.ParseArray<int> into panel indices.
			int[] panels = Helpers.ParseArray<int>(parameters.GetParamWithDefault<string>(1, null, true));

			// A missing form or a pending close skips the refresh without failing.
			if (sender?.MiriTroForm != null)
				if (!context.IsCloseFormPending())
					await sender.MiriTroForm.RefreshPanelsAsync(context, PanelLoadingSources.ProcedureRefreshPanelByIndex, true, true, panels);

			return true;
		}
	}
}

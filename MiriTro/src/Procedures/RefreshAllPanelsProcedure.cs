/*
 * Asks FormManager to refresh every panel in one call, tagging the load with the
 * ProcedureRefreshAllPanels source. It always returns true and ignores its parameters.
 */
using System.Threading;
using System.Threading.Tasks;
using MiriTro.Attributes;
using MiriTro.Enumerations;
using MiriTro.Managers;
using MiriTro.Interfaces;
using MiriTro.Utilities;

namespace MiriTro.Procedures
{
	[Procedure("RefreshAllPanels")]
	public class RefreshAllPanelsProcedure : AsyncProcedure
	{
		public override async ValueTask<bool> ExecuteAsync(IMiriTroEntity sender, EventContext context, ServerModels.Object_Event_Procedures objectProcedure, ProcedureParameters parameters, CancellationToken cancellationToken = default)
		{
			await FormManager.Instance.RefreshAllAsync(context, PanelLoadingSources.ProcedureRefreshAllPanels);
			return true;
		}
	}
}

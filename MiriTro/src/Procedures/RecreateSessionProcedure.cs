/*
 * Rebuilds the session through SessionManager, then refreshes the main menu if it is the
 * navigation root. Only the session rebuild receives the cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using MiriTro.Attributes;
using MiriTro.Managers;
using MiriTro.UI.Pages;
using MiriTro.Interfaces;
using MiriTro.Utilities;

namespace MiriTro.Procedures
{
	[Procedure("RecreateSession")]
	internal class RecreateSessionProcedure : AsyncProcedure
	{
		public override async ValueTask<bool> ExecuteAsync(IMiriTroEntity sender, EventContext context, ServerModels.Object_Event_Procedures objectProcedure, ProcedureParameters parameters, CancellationToken cancellationToken = default)
		{
			await SessionManager.Instance.RecreateSession(true, cancellationToken);

			// The root page can be null or a different page; the refresh then does nothing, and
			// the procedure still succeeds.
			if (App.MainNavigationPage?.RootPage is MainMenuPage mmPage)
				await mmPage.RefreshAsync();

			return true;
		}
	}
}

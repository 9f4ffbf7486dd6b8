/*
 * Shows a toast notification on the main thread. Parameter 1 is the text and parameter 2 the
 * timeout, both passed unchanged to AlertManager. The call is posted without waiting for it, so
 * the procedure returns true right away.
 */
using System.Threading;
using Xamarin.Forms;
using MiriTro.Attributes;
using MiriTro.Managers;
using MiriTro.ServerModels;
using MiriTro.Interfaces;
using MiriTro.Utilities;

namespace MiriTro.Procedures
{
	[Procedure("ShowToastNotification")]
	public class ShowToastNotificationProcedure : Procedure
	{
		public override bool Execute(IMiriTroEntity sender, EventContext context, ServerModels.Object_Event_Procedures objectProcedure, ProcedureParameters parameters, System.Threading.CancellationToken cancellationToken = default)
		{
			string text = parameters.GetParam<string>(1, true);
			int timeout = parameters.GetParam<int>(2, true);

			// SafeBeginInvokeOnMainThread only queues the work, so the toast can appear after
			// Execute has already returned.
			Helpers.SafeBeginInvokeOnMainThread(() =>
			{
				AlertManager.DisplayToastNotification(text, timeout);
			}, "");

			return true;
		}
	}
}

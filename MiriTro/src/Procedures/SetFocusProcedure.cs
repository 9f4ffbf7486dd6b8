/*
 * Moves input focus to a named view object. It respects the AutoFocus setting unless parameter 1
 * asks to ignore it. Focus is set later on the main thread, so the procedure returns before focus
 * actually moves.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using MiriTro.Attributes;
using MiriTro.Enumerations;
using MiriTro.Managers;
using MiriTro.ServerModels;
using MiriTro.Interfaces;
using MiriTro.UI.Objects;
using MiriTro.Utilities;

namespace MiriTro.Procedures
{
	[Procedure("SetFocus")]
	public class SetFocusProcedure : Procedure
	{
		public override bool Execute(IMiriTroEntity sender, EventContext context, ServerModels.Object_Event_Procedures objectProcedure, ProcedureParameters parameters, System.Threading.CancellationToken cancellationToken = default)
		{
			string objName = parameters.GetParam<string>(0, true);
			bool ignoreAutoFocus = parameters.GetParamWithDefault<bool>(1, false, true);

			// With the default false for parameter 1, AutoFocus turned off ends the procedure with
			// success and leaves focus unchanged.
			if (!ignoreAutoFocus)
				if (!SettingsManager.AutoFocus.Value)
					return true;

			var o = Helpers.FindObject(sender, objName);

			// Objects that are not IMiriTroViewObject, including a missing object, are skipped.
			if (o is IMiriTroViewObject viewObj)
				Task.Run(() => Helpers.SafeBeginInvokeOnMainThread(() => viewObj.SetFocus(), ""));

			return true;
		}
	}
}

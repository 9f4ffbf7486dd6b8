/*
 * Shows a text input box with OK and Cancel buttons and stores the reply in context.Result.
 * Parameter 1 is the caption and parameter 2 the prompt. A null reply clears the result instead.
 */
using System.Threading;
using System.Threading.Tasks;
using MiriTro.Attributes;
using MiriTro.Enumerations;
using MiriTro.Managers;
using MiriTro.ServerModels;
using MiriTro.Interfaces;
using MiriTro.UI.Objects;
using MiriTro.Utilities;

namespace MiriTro.Procedures
{
	[Procedure("ShowInputBoxString")]
	public class ShowInputBoxStringProcedure : InputBoxProcedure
	{
		public override async ValueTask<bool> ExecuteAsync(IMiriTroEntity sender, EventContext context, ServerModels.Object_Event_Procedures objectProcedure, ProcedureParameters parameters, CancellationToken cancellationToken = default)
		{
			string caption = parameters.GetParam<string>(1, true);
			string prompt = parameters.GetParam<string>(2, true);

			// The same call as the numeric variant, with false and 0 where that one passes true
			// and a decimal count.
			string value = await ShowInput(null, prompt, caption, false, 0, DialogResult.OK, new ButtonInfo("OK", DialogResult.OK), new ButtonInfo("Cancel", DialogResult.Cancel));

			// An empty string is not null, so it is stored as a result rather than clearing it.
			if (value != null)
				context.Result.Set(value);
			else
				context.Result.Clear();

			return true;
		}
	}
}

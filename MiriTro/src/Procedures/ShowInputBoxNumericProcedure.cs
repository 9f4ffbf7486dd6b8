/*
 * Shows a numeric input box with OK and Cancel buttons. Parameter 1 is the caption, parameter 2
 * the prompt and parameter 3 the decimal count. The number entered goes into context.Result, and a
 * null reply clears the result.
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
	[Procedure("ShowInputBoxNumeric")]
	public class ShowInputBoxNumericProcedure : InputBoxProcedure
	{
		public override async ValueTask<bool> ExecuteAsync(IMiriTroEntity sender, EventContext context, ServerModels.Object_Event_Procedures objectProcedure, ProcedureParameters parameters, CancellationToken cancellationToken = default)
		{
			decimal result = 0;

			string caption = parameters.GetParam<string>(1, true);
			string prompt = parameters.GetParam<string>(2, true);
			int decimals = parameters.GetParam<int>(3, true);

			// The true argument and the decimals count are the only differences from the string
			// input call.
			string value = await ShowInput(null, prompt, caption, true, decimals, DialogResult.OK, new ButtonInfo("OK", DialogResult.OK), new ButtonInfo("Cancel", DialogResult.Cancel));

			if (value != null)
			{
				// A reply that does not parse leaves result at 0, so text such as "abc" stores 0
				// rather than clearing.
				decimal.TryParse(value, out result);
				context.Result.Set(result);
			}
			else
				context.Result.Clear();

			return true;
		}
	}
}

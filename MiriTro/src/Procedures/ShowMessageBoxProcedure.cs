/*
 * Shows an alert on the main thread with either Yes/No or a single OK button, and records which
 * answer was given. Parameter 1 is the text, parameter 2 the caption and parameter 3 the button
 * set. The button labels are translated through LocalizationManager, but context.Result always
 * receives the untranslated constants "Yes", "No" or "OK".
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MiriTro.Attributes;
using MiriTro.Managers;
using MiriTro.Interfaces;
using MiriTro.Utilities;

namespace MiriTro.Procedures
{
	[Procedure("ShowMessageBox")]
	public class ShowMessageBoxProcedure : AsyncProcedure
	{
		/// <summary>
		/// These constants are both the keys for translating the button labels and the values
		/// written to the result.
		/// </summary>
		private const string Yes = "Yes";
		private const string No = "No";
		private const string OK = "OK";

		public override async ValueTask<bool> ExecuteAsync(IMiriTroEntity sender, EventContext context, ServerModels.Object_Event_Procedures objectProcedure, ProcedureParameters parameters, CancellationToken cancellationToken = default)
		{
			string text = parameters.GetParam<string>(1, true);
			string caption = parameters.GetParam<string>(2, true);
			string buttons = parameters.GetParam<string>(3, true);
			string dlgResultId = parameters.GetParam<string>(4, true);
			string btnResultId = parameters.GetParam<string>(5, true);

			await Helpers.InvokeOnMainThread(async () =>
			{
				// The match ignores case, so "YesNo" and "yesno" both show two buttons, while any
				// other text, even empty, falls to the OK branch.
				switch (buttons.ToLower())
				{
					case "yesno":
						// DisplayAlert returns true for the accept button, which is the translated
						// Yes label, so a true reply stores "Yes".
						if (await AlertManager.DisplayAlert(caption, text, LocalizationManager.t(Yes), LocalizationManager.t(No)))
							context.Result.Set(Yes);
						else
							context.Result.Set(No);
						break;
					case "ok":
					default:
						await AlertManager.DisplayAlert(caption, text, LocalizationManager.t(OK));
						context.Result.Set(OK);
						break;
				}
			});
			
			// The result is set inside the main-thread call, which is awaited, so it is filled in
			// before the procedure returns true.
			return true;
		}
	}
}

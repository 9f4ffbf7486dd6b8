/*
 * Shows an action sheet of options and stores the chosen option's index in context.Result.
 * Parameter 0 is the caption and every later parameter is one option. Cancelling, or giving fewer
 * than two options, stores -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using MiriTro.Attributes;
using MiriTro.Enumerations;
using MiriTro.Managers;
using MiriTro.ServerModels;
using MiriTro.Interfaces;
using MiriTro.Utilities;

namespace MiriTro.Procedures
{
	[Procedure("ShowPopupMenu")]
	public class ShowPopupMenuProcedure : AsyncProcedure
	{
		public override async ValueTask<bool> ExecuteAsync(IMiriTroEntity sender, EventContext context, ServerModels.Object_Event_Procedures objectProcedure, ProcedureParameters parameters, CancellationToken cancellationToken = default)
		{
			string caption = parameters.GetParam<string>(0, true);
			int selectedOption = -1;
			int[] parameterIndices = parameters.GetParameterIndices().Skip(1).ToArray();

			// The Length check means a single option never opens the sheet and yields -1.
			if (parameterIndices.Length > 1)
			{
				List<string> options = new List<string>();

				foreach (int idx in parameterIndices)
					options.Add(parameters.GetParam<string>(idx, true));

				// PauseSpinner is held while the sheet is open and released by the using block
				// when it closes.
				using (sender.MiriTroForm.PauseSpinner())
				{
					string action = await sender.MiriTroForm.ToPage().DisplayActionSheet(caption, LocalizationManager.t("Cancel"), null, options.ToArray());

					// The reply is matched by text, so options "Edit" and "Delete" give 1 for
					// "Delete". With duplicate texts, the first match wins. The Cancel reply
					// matches no option and leaves -1.
					for (int i = 0; i < options.Count; i++)
						if (action == options[i])
						{
							selectedOption = i;
							break;
						}
				}
			}

			context.Result.Set(selectedOption);

			return true;
		}
	}
}

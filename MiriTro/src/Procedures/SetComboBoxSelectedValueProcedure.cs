/*
 * Selects an entry by ID in a named picker, and can first add that entry if it is missing.
 * Parameter 0 names the picker, parameter 1 is the ID, and the optional parameter 2 is the display
 * text. A missing picker is ignored and counts as success.
 */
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
	[Procedure("SetComboBoxSelectedValue")]
	public class SetComboBoxSelectedValueProcedure : Procedure
	{
		public override bool Execute(IMiriTroEntity sender, EventContext context, ServerModels.Object_Event_Procedures objectProcedure, ProcedureParameters parameters, System.Threading.CancellationToken cancellationToken = default)
		{
			string objectName = parameters.GetParam<string>(0, true);
			int idx = parameters.GetParam<int>(1, true);
			string displayText = parameters.GetParamWithDefault<string>(2, null, true);

			var obj = Helpers.FindObject<MiriTroPicker>(sender, objectName);

			if (obj != null)
			{
				// An entry is added only when the ID is absent and the text is non-blank;
				// otherwise no entry is added, and selection is still attempted.
				if (!obj.ContainsID(idx) && !string.IsNullOrWhiteSpace(displayText))
					obj.InsertItem(idx, displayText);

				obj.SetSelectedID(idx);
			}

			return true;
		}
	}
}

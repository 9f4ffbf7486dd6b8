/*
 * Runs the base remote procedure, reads its result as a JSON array of items, and shows them in a
 * picker popup. The chosen item's ID is written to context.Result as a string. Closing the popup
 * without a choice writes an empty string instead. A failed base call returns false before
 * anything is shown.
 */
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiriTro.Attributes;
using MiriTro.Managers;
using MiriTro.UI.Popups;
using MiriTro.Interfaces;
using MiriTro.Utilities;

namespace MiriTro.Procedures
{
	[Procedure("ShowPicker")]
	public class ShowPickerProcedure : ExecuteRemoteProcedure
	{
		/// <summary>
		/// Only an integer value of 1 counts as selected, so a missing "Selected" field and a value
		/// of 0 both mean not selected.
		/// </summary>
		private bool IsSelected(JToken token)
		{
			if (token == null)
				return false;

			return token.Value<int>() == 1;
		}

		public override async ValueTask<bool> ExecuteAsync(IMiriTroEntity sender, EventContext context, ServerModels.Object_Event_Procedures objectProcedure, ProcedureParameters parameters, CancellationToken cancellationToken = default)
		{
			var baseProcResult = await base.ExecuteAsync(sender, context, objectProcedure, parameters, cancellationToken);

			if (!baseProcResult)
				return false;

			string title = parameters.GetParam<string>(1, true);
			string smartTitle = parameters.GetParam<string>(3, true);

			// context.Result must hold a JSON array at this point; each element needs ID and
			// DisplayText fields.
			JArray json = JArray.Parse(context.Result.ToString());

			string resultObject = "";

			// For example, {"ID":7,"DisplayText":"Box","Selected":1} becomes a preselected item
			// with ID 7.
			var itemList = json.Select(r => new PickerItem
			{
				ID = r["ID"].Value<int>(),
				DisplayText = r["DisplayText"].Value<string>(),
				Selected = IsSelected(r["Selected"])
			}).ToList();

			// The popup is disposed by the using block once ShowAsync completes.
			using (var itemPicker = new ItemPickerPopup(title, smartTitle, itemList, true))
			{
				var result = await itemPicker.ShowAsync();

				if (result != null)
					resultObject = result.ID.ToString();
			}

			context.Result.Set(resultObject);
			return true;
		}
	}
}

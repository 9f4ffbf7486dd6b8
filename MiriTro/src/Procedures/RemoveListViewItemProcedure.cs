/*
 * Removes one item, by its integer ID, from a named list view. It then copies the list's new
 * RowCount onto its panel and refreshes the form's tab badges so the counts stay in step.
 */
using System;
using System.Threading;
using MiriTro.Attributes;
using MiriTro.ServerModels;
using MiriTro.Interfaces;
using MiriTro.UI.Objects;
using MiriTro.Utilities;

namespace MiriTro.Procedures
{
	[Procedure("RemoveListViewItem")]
	public class RemoveListViewItemProcedure : Procedure
	{
		public override bool Execute(IMiriTroEntity sender, EventContext context, ServerModels.Object_Event_Procedures objectProcedure, ProcedureParameters parameters, CancellationToken cancellationToken = default)
		{
			string name = parameters.GetParam<string>(0, true);
			int itemId = parameters.GetParam<int>(1, true);

			// A missing object also fails the type test, so a wrong name and a wrong type both
			// throw the same exception.
			if (!(Helpers.FindObject(sender, name) is MiriTroListView listView))
				throw new Exception($"Object is not of type List View");

			listView.RemoveItem(itemId);
			// The panel count is synced after RemoveItem, so it reflects the list with the item
			// gone.
			listView.MiriTroPanel.RowCount = listView.RowCount;
			sender.MiriTroForm.RefreshTabBadges();

			return true;
		}
	}
}

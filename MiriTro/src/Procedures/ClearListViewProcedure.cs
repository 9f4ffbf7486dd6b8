/*
 * Empties a named list view, copies its row count onto its panel, and refreshes the form's tab
 * badges so the displayed counts match the now empty list.
 */
using MiriTro.Attributes;
using MiriTro.Interfaces;
using MiriTro.ServerModels;
using MiriTro.Utilities;
using System;
using System.Threading;

namespace MiriTro.Procedures
{
  [Procedure("ClearListView")]
  public class ClearListViewProcedure : Procedure
  {
    public override bool Execute(Interfaces.IMiriTroEntity sender, EventContext context, Object_Event_Procedures objectProcedure, ProcedureParameters parameters, CancellationToken cancellationToken = default)
    {
      // Get the parameters
      string objectName = parameters.GetParam<string>(0, true);

      // Get the object
      IMiriTroObject ui = Helpers.FindObject(sender, objectName);
      // Unlike AddListViewItem, this requires the concrete list view class, not just its
      // interface. Any other object, or none found, throws.
      if (!(ui is UI.Objects.MiriTroListView))
        throw new Exception("Object is not of type List View");
      UI.Objects.MiriTroListView miriTroListView = ui as UI.Objects.MiriTroListView;

      // Clear the list view
      miriTroListView.Clear();
      miriTroListView.MiriTroPanel.RowCount = miriTroListView.RowCount;
      sender.MiriTroForm.RefreshTabBadges();

      // Return
      return true;
    }
  }
}

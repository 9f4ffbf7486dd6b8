/*
 * Handles the AddListViewItem procedure. It looks up a named object on the sender, requires it to
 * be a list view, and appends one row built from a JSON object with the keys Line1, Line2 and
 * BoundData.
 */
using MiriTro.Attributes;
using MiriTro.Interfaces;
using MiriTro.ServerModels;
using MiriTro.Utilities;
using Newtonsoft.Json.Linq;
using System;
using System.Threading;

namespace MiriTro.Procedures
{
  [Procedure("AddListViewItem")]
  public class AddListViewItemProcedure : Procedure
  {
    public override bool Execute(Interfaces.IMiriTroEntity sender,
      EventContext context,
      Object_Event_Procedures objectProcedure,
      ProcedureParameters parameters,
      CancellationToken cancellationToken = default)
    {
      // Get the parameters
      string objectName = parameters.GetParam<string>(0, true);
      JObject rowObject = parameters.GetParam<JObject>(1, true);

      // Get the object
      IMiriTroObject ui = Helpers.FindObject(sender, objectName);
      // A null lookup result also fails this test, so a name that finds nothing throws the same
      // exception as an object of the wrong type.
      if (!(ui is UI.Objects.IMiriTroListView))
        throw new Exception("Object is not of type List View");
      UI.Objects.IMiriTroListView miriTroListView = ui as UI.Objects.IMiriTroListView;

      // Add the item
      UI.Objects.MiriTroListView.MainRowData itemData = new UI.Objects.MiriTroListView.MainRowData
      {
        ItemID = new DataID { ID = miriTroListView.RowCount },
        Line1 = (rowObject["Line1"] ?? "").ToString(),
        Line2 = (rowObject["Line2"] ?? "").ToString(),
        BoundData = rowObject["BoundData"],
      };

      // The new row's ID is the row count read before this add, so in a list of three rows the new
      // row gets ID 3. A missing Line1 or Line2 becomes an empty string, and a missing BoundData
      // stays null.
      miriTroListView.AddItem(itemData);

      // Return
      return true;
    }
  }
}

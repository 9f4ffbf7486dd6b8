/*
 * Handles the ActivatePanel procedure. It reads one required integer, the panel index, from
 * parameter 0, asks the sender's form to activate that panel, and always reports success.
 */
using MiriTro.Attributes;
using MiriTro.Interfaces;
using MiriTro.ServerModels;
using MiriTro.Utilities;
using System.Threading;

namespace MiriTro.Procedures
{
  [Procedure("ActivatePanel")]
  public class ActivatePanelProcedure : Procedure
  {
    public override bool Execute(
      Interfaces.IMiriTroEntity sender,
      EventContext context,
      Object_Event_Procedures objectProcedure,
      ProcedureParameters parameters,
      CancellationToken cancellationToken = default)
    {
      // Get the parameters
      int panelIndex = parameters.GetParam<int>(0, true);

      // Activate the panel
      sender.MiriTroForm.ActivatePanel(panelIndex);

      // Return
      return true;
    }
  }
}

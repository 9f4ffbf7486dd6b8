/*
 * Closes the sender's form right away, passing the event context and the optional second
 * parameter, default null, and returns the outcome of the close call. With no sender or no form
 * there is nothing to close, and it returns true.
 */
using MiriTro.Attributes;
using MiriTro.Interfaces;
using MiriTro.ServerModels;
using MiriTro.Utilities;
using System.Threading;
using System.Threading.Tasks;

namespace MiriTro.Procedures
{
  [Procedure("CloseFormWithEvent")]
  public class CloseFormWithEventProcedure : AsyncProcedure
  {
    public async override ValueTask<bool> ExecuteAsync(
      Interfaces.IMiriTroEntity sender,
      EventContext context,
      Object_Event_Procedures objectProcedure,
      ProcedureParameters parameters,
      CancellationToken cancellationToken = default)
    {
      var valueForOnClose = parameters.GetParamWithDefault<object>(1, null, true);

      return sender?.MiriTroForm == null ||
        await sender.MiriTroForm.CloseAsync(context, valueForOnClose, true);
    }
  }
}

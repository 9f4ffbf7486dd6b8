/*
 * Queues a form close on the event context instead of closing at once. It hands along the optional
 * third parameter, default null, as the value for the close, and always reports success.
 */
using MiriTro.Attributes;
using MiriTro.Interfaces;
using MiriTro.ServerModels;
using MiriTro.Utilities;
using System.Threading;

namespace MiriTro.Procedures
{
  [Procedure("CloseForm")]
  public class CloseFormProcedure : Procedure
  {
    public override bool Execute(Interfaces.IMiriTroEntity sender, EventContext context, Object_Event_Procedures objectProcedure, ProcedureParameters parameters, CancellationToken cancellationToken = default)
    {
      var valueForOnClose = parameters.GetParamWithDefault<object>(2, null, true);

      context.EnqueueCloseForm(valueForOnClose);
      return true;
    }
  }
}

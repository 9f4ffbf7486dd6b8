/*
 * Copies the text in parameter 2 to the clipboard through the platform clipboard service, passing
 * an empty first argument. If no clipboard service is registered nothing is copied, and either way
 * the procedure reports success.
 */
using MiriTro.Attributes;
using MiriTro.Interfaces;
using MiriTro.ServerModels;
using MiriTro.Utilities;
using Xamarin.Forms;
using System.Threading;

namespace MiriTro.Procedures
{
  [Procedure("CopyToClipboard")]
  public class CopyToClipboardProcedure : Procedure
  {
    public override bool Execute(Interfaces.IMiriTroEntity sender, EventContext context, Object_Event_Procedures objectProcedure, ProcedureParameters parameters, CancellationToken cancellationToken = default)
    {
      var stringToCopy = parameters.GetParam<string>(2, true);

      // Copy record to clipboard
      var clipboardImplementation = DependencyService.Get<IClipboard>();
      clipboardImplementation?.CopyToClipboard("", stringToCopy);

      return true;
    }
  }
}

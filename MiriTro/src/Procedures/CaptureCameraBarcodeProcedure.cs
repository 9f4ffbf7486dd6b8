/*
 * Runs the platform camera barcode scanner and stores the scanned text, possibly null, as the
 * event result. It reports success only when that text is neither null nor blank.
 */
using MiriTro.Attributes;
using MiriTro.Interfaces;
using MiriTro.ServerModels;
using MiriTro.Utilities;
using Xamarin.Forms;
using System.Threading;
using System.Threading.Tasks;

namespace MiriTro.Procedures
{
  [Procedure("CaptureCameraBarcode")]
  public class CaptureCameraBarcodeProcedure : AsyncProcedure
  {
    public async override ValueTask<bool> ExecuteAsync(
      Interfaces.IMiriTroEntity sender,
      EventContext context,
      Object_Event_Procedures objectProcedure,
      ProcedureParameters parameters,
      CancellationToken cancellationToken = default)
    {
      // Start Scanner
      var result = await DependencyService.Get<ICameraBarcodeScannerService>().Scan();

      // Put the result
      context.Result.Set(result?.Text);

      // Return
      return !string.IsNullOrWhiteSpace(result?.Text);
    }
  }
}

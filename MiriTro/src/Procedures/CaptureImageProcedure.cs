/*
 * Takes a picture through the camera manager for the sender, passing two required flags read from
 * parameters 0 and 1. It stores whatever comes back as the event result and reports success only
 * when that value is not null.
 */
using MiriTro.Attributes;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.ServerModels;
using MiriTro.Utilities;
using System.Threading;
using System.Threading.Tasks;

namespace MiriTro.Procedures
{
  [Procedure("CaptureImage")]
  public class CaptureImageProcedure : AsyncProcedure
  {
    public async override ValueTask<bool> ExecuteAsync(
      Interfaces.IMiriTroEntity sender,
      EventContext context,
      Object_Event_Procedures objectProcedure,
      ProcedureParameters parameters,
      CancellationToken cancellationToken = default)
    {
      bool compress = parameters.GetParam<bool>(0, true);
      bool overwrite = parameters.GetParam<bool>(1, true);

      // Take the picture
      var result = await CameraManager.Instance.TakePictureAsync(sender, compress, overwrite);

      // Put the result
      context.Result.Set(result);

      // Return
      return result != null;
    }
  }
}

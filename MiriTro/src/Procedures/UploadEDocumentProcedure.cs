/*
 * Uploads a captured file to the web form services under a category. Parameter 0 is the category
 * and parameter 1 holds the file. context.Result is set to an empty string first, and the
 * procedure returns true once the upload finishes.
 */
using System.Threading;
using System.Threading.Tasks;
using MiriTro.Attributes;
using MiriTro.ServerModels;
using MiriTro.Interfaces;
using MiriTro.Utilities;
using MiriTro.Managers;
using MiriTro.Managers.Web;

namespace MiriTro.Procedures
{
	[Procedure("UploadEDocument")]
	public class UploadEDocumentProcedure : AsyncProcedure
	{
		public override async ValueTask<bool> ExecuteAsync(IMiriTroEntity sender, EventContext context, ServerModels.Object_Event_Procedures objectProcedure, ProcedureParameters parameters, CancellationToken cancellationToken = default)
		{
			string category = parameters.GetParam<string>(0, true);
			CameraManager.Result file = parameters.GetParam<CameraManager.Result>(1, true);

			// The result is set before the upload, so callers read an empty string even when the
			// upload throws.
			context.Result.Set(string.Empty);

			// The cancellation token is passed to the upload, so cancelling can end it early.
			await WebFormServicesManager.Instance.UploadEDocument(category, file, cancellationToken);

			return true;
		}
	}
}

/*
 * Produces a report, saves it as a PDF on the device and opens it in the file viewer. Server
 * feature support decides where the report comes from: the async GenerateReport handler or the
 * inherited remote call. Either source must leave base64 text in the context result, which is then
 * decoded.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MiriTro.Attributes;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.Utilities;
using Xamarin.Forms;

namespace MiriTro.Procedures
{
    [Procedure("GenerateReport")]
    public class GenerateReportProcedure : ExecuteRemoteProcedure
    {
        public override async ValueTask<bool> ExecuteAsync(IMiriTroEntity sender, EventContext context, ServerModels.Object_Event_Procedures objectProcedure, ProcedureParameters parameters,
            CancellationToken cancellationToken = default)
        {
            if (ServerFeaturesManager.ASYNC_REPORT.Supports())
            {
                //New Async interface
                if (await new HandlerManager().InvokeHandler(sender, context, "GenerateReport", parameters.ToArray()) != HandlerManager.HandlerResults.Done) return false;
            }
            else 
            {
                //Legacy method
                if (!await base.ExecuteAsync(sender, context, objectProcedure, parameters, cancellationToken)) return false;
            }

            // Parameter 1 is only used as the viewer title.
            string pdfTitle = parameters.GetParam<string>(1);
            // Convert.FromBase64String throws a FormatException if the result is not valid base64
            // text.
            byte[] data = Convert.FromBase64String(context.Result.ToString());
            var saveLoad = DependencyService.Get<ISaveAndLoad>();
            var fileViewer = DependencyService.Get<IFileViewer>();
            // The file name is fixed, so each report overwrites the previous one.
            var pdfViewerPath = saveLoad.Combine(await saveLoad.GetExternalAppFolder(), "Documents", "LanveRixReportOutput.pdf");
            await saveLoad.SaveBinaryAsync(pdfViewerPath, data, cancellationToken);

            fileViewer.Open(pdfTitle, pdfViewerPath);

            return true;
        }
    }
}

/*
 * Fetches an electronic document and either opens it in the device file viewer or passes it to the
 * save path, chosen by the first parameter. When the server supports the download-data feature,
 * the web download manager streams the document, and its callback wraps the name and stream in an
 * EDocumentResult. Otherwise the inherited remote call runs, and its JSON reply is deserialised
 * into an EDocumentResult that is processed the same way. The action is parsed first, so a None
 * action ends the procedure before the server is contacted.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using MiriTro.Attributes;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.Managers.Web;
using MiriTro.ServerModels;
using MiriTro.UI.Objects;
using MiriTro.Utilities;
using Xamarin.Forms;

namespace MiriTro.Procedures
{
    [Procedure(nameof(DownloadEDocument))]
    partial class DownloadEDocument : ExecuteRemoteProcedure
    {
        /// <summary>
        /// The numeric values match the numeric strings ParseAction accepts, so "1" and "save" map
        /// to the same member.
        /// </summary>
        private enum EDocumentActions
        {
            None = -1,
            View = 0,
            Save = 1
        }

        /// <summary>
        /// Holds either byte content, which the JSON path fills, or a stream, which the download
        /// path fills. Dispose releases only the stream.
        /// </summary>
        private class EDocumentResult : IDisposable
        {
            public string FileName { get; set; }
            public byte[] FileContent { get; set; }
            public Stream FileContentStream { get; set; }

            public EDocumentResult()
            {
            }

            public EDocumentResult(string fileName, Stream fileContentStream)
            {
                FileName = fileName;
                FileContentStream = fileContentStream;
            }

            public void Dispose()
            {
                FileContentStream?.Dispose();
                // Clearing the reference after disposal makes a second Dispose call a no-op.
                FileContentStream = null;
            }
        }

        public override async ValueTask<bool> ExecuteAsync(IMiriTroEntity sender, EventContext context, Object_Event_Procedures objectProcedure, ProcedureParameters parameters, CancellationToken cancellationToken = default)
        {
            // An unrecognised action throws inside ParseAction, so a bad first parameter surfaces
            // as an exception rather than a false result.
            var eDocumentAction = ParseAction(parameters.GetParam<string>(0));

            if (eDocumentAction == EDocumentActions.None)
                return false;

            if (ServerFeaturesManager.DOWNLOAD_DATA.Supports())
            {
                // Parameter 1 identifies the document. The lambda captures the parsed action, so
                // every file the manager delivers goes through the same View or Save branch.
                await WebDownloadDataManager.Instance.DownloadDataAsync("EDocument", parameters.GetParam<string>(1),
                    async (fileName, fileSize, fileStream) =>
                    {
                        await ProcessResult(eDocumentAction, new EDocumentResult(fileName, fileStream), cancellationToken);
                    });
            }
            else
            {
                // The base call stores the server reply in context.Result, which ParseResultObject
                // reads on the next line. This order is required.
                await base.ExecuteAsync(sender, context, objectProcedure, parameters, cancellationToken);
                // Json.NET maps the reply's properties onto FileName and FileContent, reading the
                // byte array from base64 text.
                await ProcessResult(eDocumentAction, ParseResultObject(context).ToObject<EDocumentResult>(), cancellationToken);
            }

            return true;
        }

        private static ValueTask ProcessResult(EDocumentActions eDocumentAction, EDocumentResult result, CancellationToken cancellationToken)
        {
            // None never reaches this switch because ExecuteAsync returns first. Any other value
            // throws.
            return eDocumentAction switch
            {
                EDocumentActions.View => ViewEDocumentAsync(result, cancellationToken),
                EDocumentActions.Save => SaveEDocumentAsync(result, cancellationToken),
                _ => throw new Exception("Invalid EDocument action")
            };
        }

        private static JObject ParseResultObject(EventContext context)
        {
            var resultString = context.Result.ToString();

            // A null-like, empty or whitespace reply is rejected here rather than handed to the
            // JSON parser.
            if (!string.IsNullOrWhiteSpace(resultString))
                return JObject.Parse(resultString);

            throw new Exception("Invalid result object");
        }

        private static EDocumentActions ParseAction(string action)
        {
            // Input is trimmed and lower-cased, so " View " and "0" both give View. A null action
            // falls to the discard arm and throws.
            return action?.Trim()?.ToLower() switch
            {
                "view" or "0" => EDocumentActions.View,
                "save" or "1" => EDocumentActions.Save,
                "none" or "-1" => EDocumentActions.None,
                _ => throw new Exception($"Invalid action '{action}'")
            };
        }

        private static async ValueTask ViewEDocumentAsync(EDocumentResult result, CancellationToken cancellationToken)
        {
            var saveLoad = DependencyService.Get<ISaveAndLoad>();
            var fileViewer = DependencyService.Get<IFileViewer>();
            var pdfViewerPath = saveLoad.Combine(await saveLoad.GetExternalAppFolder(),
                "Documents",
                "EDoc");

            // The EDoc folder is emptied first, so it only ever holds the document being opened.
            foreach (var file in saveLoad.GetFiles(pdfViewerPath))
            {
                saveLoad.DeleteFile(file.FileName);
            }

            // GetFileName drops any directory part of the server-supplied name, so
            // "a/b/report.pdf" is written as "report.pdf" inside the EDoc folder.
            var fullFilePath = saveLoad.Combine(pdfViewerPath, Path.GetFileName(result.FileName));

            // Byte content takes precedence when both are set, and the stream is used only when
            // there are no bytes.
            if (result.FileContent != null)
                await saveLoad.SaveBinaryAsync(fullFilePath, result.FileContent, cancellationToken);
            else if (result.FileContentStream != null)
                await saveLoad.SaveBinaryAsync(fullFilePath, result.FileContentStream, cancellationToken);

            // The viewer title is the name without its extension, so "report.pdf" is shown as
            // "report".
            fileViewer.Open(Path.GetFileNameWithoutExtension(result.FileName), fullFilePath);
        }
    }
}

using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MiriTro.Interfaces;
using MiriTro.Managers;
using Xamarin.Forms;

namespace MiriTro.Procedures
{
    partial class DownloadEDocument
    {
        /// <summary>
        /// Keeps the document in the app's external Documents folder, where the viewer's EDoc
        /// folder does not clear it, and tells the user where it went.
        /// </summary>
        private static async ValueTask SaveEDocumentAsync(EDocumentResult result, CancellationToken cancellationToken)
        {
            var saveLoad = DependencyService.Get<ISaveAndLoad>();
            var fullFilePath = saveLoad.Combine(await saveLoad.GetExternalAppFolder(), "Documents", Path.GetFileName(result.FileName));

            if (result.FileContent != null)
                await saveLoad.SaveBinaryAsync(fullFilePath, result.FileContent, cancellationToken);
            else if (result.FileContentStream != null)
                await saveLoad.SaveBinaryAsync(fullFilePath, result.FileContentStream, cancellationToken);

            AlertManager.DisplayToastNotification(LocalizationManager.t("Saved") + ": " + fullFilePath, 3000);
        }
    }
}

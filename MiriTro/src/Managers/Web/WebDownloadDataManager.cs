/*
 * Fetches a data item from DownloadData.ashx by type and ID, then hands the raw response to a
 * caller-supplied async callback instead of reading it here.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Net.Http;

namespace MiriTro.Managers.Web
{
    public class WebDownloadDataManager : WebServicesManager
    {
        private static WebDownloadDataManager _instance;
        public static WebDownloadDataManager Instance
        {
            get { return _instance ?? (_instance = new WebDownloadDataManager()); }
        }

        /// <summary>
        /// The constructor is public, so instances besides the shared one can be created.
        /// </summary>
        public WebDownloadDataManager()
        {
        }

        public async Task DownloadDataAsync(String dataType, String dataID, Func<string, long?, Stream, Task> callbackAsync, CancellationToken cancellationToken = default(CancellationToken))
        {
            await PostHttp("DownloadData.ashx")
                .WithInteractiveAuthToken()
                .WithParameter("DataType", dataType)
                .WithParameter("DataID", dataID)
                .ExecuteAsync(async (HttpResponseMessage response) =>
                {
                    // The callback gets the Content-Disposition file name with its surrounding
                    // quotes trimmed (null if absent), the Content-Length (null if unknown) and
                    // the body stream. It is awaited within the handler passed to ExecuteAsync.
                    await callbackAsync(
                        response.Content.Headers.ContentDisposition?.FileName?.Trim('"'),
                        response.Content.Headers.ContentLength,
                        await response.Content.ReadAsStreamAsync());
                }, cancellationToken);
        }
    }
}

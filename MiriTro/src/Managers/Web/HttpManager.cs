/*
 * Downloads web content through one shared HttpClient whose handler shapes every request it sends.
 * The handler accepts a server certificate only when TLS reports no policy errors. It puts a JSON
 * auth-token body on requests under /Graphics/Entities/, adds a cached User-Agent and then lets
 * SessionManager set authorization. DownloadToStream copies a response body in chunks while
 * reporting throttled progress, and DownloadAsText and DownloadAsFile route that copy into memory
 * or into a file.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using MiriTro.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MiriTro.Managers.Web
{
    public class HttpManager
    {
        /// <summary>
        /// Caps how many response bytes the client will buffer; it is applied to the shared client
        /// in its constructor, together with the timeout below.
        /// </summary>
        protected const int MAX_BUFFER_SIZE = 9999999;
        protected static readonly TimeSpan TIMEOUT = TimeSpan.FromMinutes(1);

        private class MiriTroHttpClient : HttpClient
        {
            /// <summary>
            /// The User-Agent parts are static, so they are built once for all handler instances;
            /// the flag records that building was attempted, even if it failed.
            /// </summary>
            private static bool _initializedUserAgent = false;
            private static ProductInfoHeaderValue _userAgentProductVersion = null;
            private static ProductInfoHeaderValue _userAgentComment = null;

            public MiriTroHttpClient() : base(new MiriTroHttpHandler())
            {
                MaxResponseContentBufferSize = MAX_BUFFER_SIZE;
                Timeout = TIMEOUT;
            }

            private class MiriTroHttpHandler : HttpClientHandler
            {
                public MiriTroHttpHandler() : base()
                {
                    ServerCertificateCustomValidationCallback = OnServerCertificateCustomValidationCallback;
                }

                private bool OnServerCertificateCustomValidationCallback(HttpRequestMessage arg1, System.Security.Cryptography.X509Certificates.X509Certificate2 arg2, System.Security.Cryptography.X509Certificates.X509Chain arg3, System.Net.Security.SslPolicyErrors arg4)
                {
                    // Accepts the certificate only when the platform reported no SSL policy
                    // errors; any chain, name or missing-certificate error rejects the connection.
                    return arg4 == System.Net.Security.SslPolicyErrors.None;
                }

                protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
                {
                    // Any request whose path contains /Graphics/Entities/, in any letter case, has
                    // its content replaced by a JSON object holding only a freshly generated
                    // silent auth token, so a body set by the caller is discarded.
                    if (request.RequestUri.LocalPath.Contains("/Graphics/Entities/", StringComparison.InvariantCultureIgnoreCase))
                    {
                        string json = Newtonsoft.Json.JsonConvert.SerializeObject(new System.Collections.Generic.Dictionary<string, object>
                        {
                            { "AuthToken", SessionManager.Instance.GenerateAuthTokenSilent() }
                        });

                        request.Content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                    }

                    // Each outgoing request gets the cached User-Agent parts; a part that could
                    // not be built stays null and is skipped.
                    InitializeUserAgent();
                    if (_userAgentProductVersion != null)
                        request.Headers.UserAgent.Add(_userAgentProductVersion);
                    if (_userAgentComment != null)
                        request.Headers.UserAgent.Add(_userAgentComment);

                    // Authorization is applied last, after the body and User-Agent are in place
                    // and just before the base handler sends.
                    SessionManager.Instance.SetupAuthorization(request);

                    return base.SendAsync(request, cancellationToken);
                }

                private static void InitializeUserAgent()
                {
                    if (_initializedUserAgent)
                        return;
                    // The flag is set before anything is built, so a failed lookup is not retried
                    // on later requests.
                    _initializedUserAgent = true;

                    try
                    {
                        // Any failure getting the version service or its value is swallowed,
                        // leaving the product token null.
                        string version = DependencyService.Get<IVersionInfoService>().Version;
                        _userAgentProductVersion = new ProductInfoHeaderValue("ZalreBex", version);
                    }
                    catch { }

                    try
                    {
                        // The comment token takes the form (platform;OS version); failures here
                        // are swallowed the same way.
                        _userAgentComment = new ProductInfoHeaderValue("(" + Device.RuntimePlatform + ";" + DeviceInfo.VersionString + ")");
                    }
                    catch { }
                }
            }
        }


        private static MiriTroHttpClient _httpClient;
        public static HttpClient HttpClient
        {
            // Created on first use and shared by every HttpManager instance and subclass.
            get { return _httpClient ?? (_httpClient = new MiriTroHttpClient()); }
        }

        public HttpManager()
        {
        }

        public async Task DownloadToStream(string source, Stream destStream, IProgress<string> progress)
        {
            TimeSpan UPDATE_INTERVAL = new TimeSpan(0, 0, 0, 0, 100);
            DateTime lastUpdateTime = DateTime.MinValue;

            byte[] buffer = new byte[10240];
            int totalAmountRead = 0;

            // ResponseHeadersRead returns once the headers arrive, so the body is streamed below
            // instead of being buffered against the size cap; a non-success status throws before
            // any bytes are written.
            HttpResponseMessage response = await HttpClient.GetAsync(source, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();

            using (Stream httpStream = await response.Content.ReadAsStreamAsync())
            {
                while (true)
                {
                    // Reads up to 10 KB per pass; a zero-byte read marks the end of the body.
                    int amountRead = await httpStream.ReadAsync(buffer, 0, buffer.Length);
                    if (amountRead == 0)
                        break;
                    await destStream.WriteAsync(buffer, 0, amountRead);
                    totalAmountRead += amountRead;

                    if (progress != null)
                    {
                        // Progress is reported at most once per 100 ms; because lastUpdateTime
                        // starts at MinValue, the first chunk always reports.
                        if (DateTime.Now > lastUpdateTime + UPDATE_INTERVAL)
                        {
                            lastUpdateTime = DateTime.Now;

                            // With a known length, 512000 of 1024000 bytes reports 50%; without
                            // one, 512000 bytes reports 500kb.
                            if (response.Content.Headers.ContentLength.HasValue)
                                progress.Report($"{(int)(totalAmountRead / (double)response.Content.Headers.ContentLength.Value * 100.0)}%");
                            else
                                progress.Report($"{totalAmountRead/1024}kb");
                        }
                    }
                }
            }
        }

        public async Task<String> DownloadAsText(string source, IProgress<string> progress)
        {
            using (MemoryStream outStream = new MemoryStream())
            {
                await DownloadToStream(source, outStream, progress);
                await outStream.FlushAsync();
                // The stream is rewound after writing so the reader starts at the first byte
                // rather than at the end.
                outStream.Position = 0;

                using (StreamReader reader = new StreamReader(outStream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        public async Task DownloadAsFile(string source, string destFileName, IProgress<string> progress)
        {
            MiriTro.Interfaces.ISaveAndLoad fileService = DependencyService.Get<MiriTro.Interfaces.ISaveAndLoad>();
            // FileMode.Create truncates an existing file, and FileShare.None blocks other opens
            // until the stream is disposed, which happens both when the download ends and when it
            // throws.
            using (Stream fileStream = fileService.OpenFile(destFileName, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                await DownloadToStream(source, fileStream, progress);
            }
        }
    }
}

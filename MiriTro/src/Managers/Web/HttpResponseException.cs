/*
 * Wraps a failed HTTP response in an exception whose message names the address, the numeric status
 * and the reason, as in Request to 'x' failed 404 (Not Found). It keeps the status, the reason
 * phrase and a copy of the headers for callers.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Collections.Generic;

namespace MiriTro.Managers.Web
{
    public class HttpResponseException : Exception
    {
        public HttpStatusCode HttpStatusCode { get; private set; }
        public string ReasonPhrase { get; private set; } = null;
        public Dictionary<string, IEnumerable<string>> Headers { get; private set; } = new Dictionary<string, IEnumerable<string>>();

        public HttpResponseException(string address, HttpResponseMessage response) : base(String.Format("Request to '{0}' failed {1} ({2})", address, (int)response.StatusCode, response.ReasonPhrase))
        {
            HttpStatusCode = response.StatusCode;
            ReasonPhrase = response.ReasonPhrase;
            // Only response headers are copied; content headers such as Content-Type are not part
            // of response.Headers.
            foreach (KeyValuePair<string, IEnumerable<string>> pair in response.Headers)
                Headers.Add(pair.Key, pair.Value);
        }
    }
}

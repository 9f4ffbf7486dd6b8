/*
 * Builds JSON POST requests to a server and turns the replies into typed results. PostHttp or
 * PostAPI creates an HttpBuilder whose staged interfaces set the method first, then the token,
 * then the options, and end in ExecuteAsync or in WithResult/WithTransformedResult, which hand the
 * builder to an executor. Executors check reachability or an offline cache, add an auth token to
 * the parameters and send them as a JSON body. They then run HttpResponseProcessor, which throws
 * on errors or OAuth login redirects and saves a moved server URL, and finally read the body. The
 * static OfflineWarning flag reflects the latest reachability outcome.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MiriTro.Interfaces;
using MiriTro.Managers.Caching;
using MiriTro.Utilities;

namespace MiriTro.Managers.Web
{
	public abstract class WebServicesManager
	{
		/// <summary>
		/// The typed executor sets this from every reachability check, so it is true even when a
		/// cached value is returned offline. The untyped executor only resets it to false once the
		/// host is reachable.
		/// </summary>
		public static bool OfflineWarning { get; private set; }

		/// <summary>
		/// Each stage returns the next interface, so a caller must choose a method and then a token
		/// before options become available.
		/// </summary>
		protected interface IHttpBuilder
		{
			IHttpAuthenticationBuilder WithMethod(HttpMethod method);
		}
		protected interface IHttpAuthenticationBuilder
		{
			IHttpTokenBuilder WithAuthToken(bool silent);
			IHttpTokenBuilder WithIdentityToken(string userName);
			IHttpTokenBuilder WithInteractiveAuthToken() => WithAuthToken(silent: false);
			IHttpTokenBuilder WithSilentAuthToken() => WithAuthToken(silent: true);
		}
		protected interface IHttpTokenBuilder
		{
			IHttpTokenBuilder WithServer(IServerConnection server);
			IHttpTokenBuilder WithParameter(string key, object value);
			IHttpTokenBuilder IncludeLogs();
			IHttpTokenBuilder CancelAfter(TimeSpan timeSpan);
			IHttpExecutor<TResult> WithResult<TResult>();
			IHttpExecutor<TTransformedResult> WithTransformedResult<TResult,TTransformedResult>(Func<TResult,TTransformedResult> transformFunction);
			Task ExecuteAsync(Func<HttpResponseMessage, Task> callbackAsync, CancellationToken cancellationToken);
			Task ExecuteAsync(CancellationToken cancellationToken) => ExecuteAsync(null, cancellationToken);
		}

		/// <summary>
		/// One object implements all three stages, and each With call changes this instance and
		/// returns it, so options accumulate on a single object.
		/// </summary>
		private class HttpBuilder : IHttpBuilder, IHttpAuthenticationBuilder, IHttpTokenBuilder
		{
			public HttpMethod Method { get; private set; }
			public string Path { get; private set; }
			/// <summary>
			/// Taken from the active session when the builder is created; WithServer replaces it.
			/// </summary>
			public IServerConnection Server { get; private set; } = SessionManager.Instance.ActiveServer;
			public bool IncludeLogs { get; private set; }
			public TimeSpan? CancelAfter { get; private set; }

			/// <summary>
			/// Keys compare case-insensitively, so "Key" and "key" share one entry, and a repeated
			/// key keeps the last value.
			/// </summary>
			private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

			public static IHttpBuilder Create(string path) => new HttpBuilder(path);

			private HttpBuilder(string path)
			{
				Path = path;
			}

			IHttpAuthenticationBuilder IHttpBuilder.WithMethod(HttpMethod method)
			{
				Method = method;
				return this;
			}

			IHttpTokenBuilder IHttpTokenBuilder.IncludeLogs()
			{
				IncludeLogs = true;
				return this;
			}

			public enum Tokens
			{
				AuthInteractive,
				AuthSilent,
				Identity
			}

			public Tokens Token { get; private set; }
			public string IdentityUserName { get; private set; }

			/// <summary>
			/// Clears any identity user name set earlier, so whichever token call comes last
			/// decides the token.
			/// </summary>
			IHttpTokenBuilder IHttpAuthenticationBuilder.WithAuthToken(bool silent)
			{
				IdentityUserName = null;
				Token = silent ? Tokens.AuthSilent : Tokens.AuthInteractive;
				return this;
			}

			IHttpTokenBuilder IHttpAuthenticationBuilder.WithIdentityToken(string userName)
			{
				IdentityUserName = userName;
				Token = Tokens.Identity;
				return this;
			}

			IHttpTokenBuilder IHttpTokenBuilder.WithParameter(string key, object value)
			{
				_parameters[key] = value;
				return this;
			}

			IHttpTokenBuilder IHttpTokenBuilder.WithServer(IServerConnection server)
			{
				Server = server;
				return this;
			}

			IHttpTokenBuilder IHttpTokenBuilder.CancelAfter(TimeSpan timeSpan)
			{
				CancelAfter = timeSpan;
				return this;
			}

			/// <summary>
			/// Uses an identity transform, so the deserialized body is returned as is.
			/// </summary>
			IHttpExecutor<TResult> IHttpTokenBuilder.WithResult<TResult>() => ((IHttpTokenBuilder)this).WithTransformedResult<TResult,TResult>(r => r);
			IHttpExecutor<TTransformedResult> IHttpTokenBuilder.WithTransformedResult<TResult, TTransformedResult>(Func<TResult, TTransformedResult> transformFunction) => new HttpExecutor<TResult,TTransformedResult>(this, transformFunction);

			/// <summary>
			/// The CancelAfter timeout covers the whole untyped execution, including the
			/// reachability check and token generation.
			/// </summary>
			async Task IHttpTokenBuilder.ExecuteAsync(Func<HttpResponseMessage, Task> callbackAsync, CancellationToken cancellationToken)
			{
				using var cts = new ExecuteCancellationTokenSource(CancelAfter, cancellationToken);
				await new HttpExecutor(this).ExecuteAsync(callbackAsync, cts.Token);
			}

			/// <summary>
			/// The token is written into the builder's own dictionary. It therefore overwrites any
			/// "AuthToken" parameter in any letter case, and each call generates a fresh token.
			/// </summary>
			public async Task<Dictionary<string, object>> GetParametersAsync(CancellationToken cancellation)
			{
				var parameters = _parameters;

				string token;

				switch (Token)
				{
					case Tokens.AuthInteractive: token = await SessionManager.Instance.GenerateAuthTokenInteractive(cancellation); break;
					// The default label sends any value not listed to the silent token.
					case Tokens.AuthSilent:
					default: token = SessionManager.Instance.GenerateAuthTokenSilent(); break;
					case Tokens.Identity: token = SessionManager.Instance.GenerateIdentityToken(IdentityUserName); break;
				}

				parameters["AuthToken"] = token;

				return _parameters;
			}

			/// <summary>
			/// Merges the optional CancelAfter timeout with the caller's token. With a timeout,
			/// Token cancels when either the timer fires or the caller cancels; without one, the
			/// caller's token passes through and nothing is created to dispose.
			/// </summary>
			internal class ExecuteCancellationTokenSource : IDisposable
			{
				public CancellationToken Token { get; private set; }

				private CancellationTokenSource _cancelAfterTokenSource = null;
				private CancellationTokenSource _linkedTokenSource = null;

				public ExecuteCancellationTokenSource(TimeSpan? cancelAfter, CancellationToken cancellationToken)
				{
					if (cancelAfter != null)
					{
						_cancelAfterTokenSource = new CancellationTokenSource(cancelAfter.Value);
						_linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(_cancelAfterTokenSource.Token, cancellationToken);
						Token = _linkedTokenSource.Token;
					}
					else
						Token = cancellationToken;
				}

				/// <summary>
				/// Disposes the linked source before the timer source it listens to; a second call
				/// does nothing because both fields are cleared.
				/// </summary>
				public void Dispose()
				{
					if (_linkedTokenSource != null)
					{
						_linkedTokenSource.Dispose();
						_linkedTokenSource = null;
					}

					if (_cancelAfterTokenSource != null)
					{
						_cancelAfterTokenSource.Dispose();
						_cancelAfterTokenSource = null;
					}
				}
			}
		}

		protected interface IHttpExecutor<TResult>
		{
			IHttpExecutor<TResult> WithStreaming();
			IHttpExecutor<TResult> WithCacheInfo(CacheInfo<TResult> cacheInfo);
			Task<TResult> ExecuteAsync(CancellationToken cancellationToken);
		}

		private class HttpExecutor
		{
			protected HttpBuilder Builder { get; private set; }

			public HttpExecutor(HttpBuilder builder)
			{
				Builder = builder;
			}

			public async Task ExecuteAsync(Func<HttpResponseMessage, Task> callbackAsync, CancellationToken cancellationToken)
			{
				using (StopWatch.Create(Builder.Path))
				{
					// Unlike the typed executor, this path has no cache fallback: an unreachable
					// host always throws.
					if (!await NetworkManager.IsHostReachable(Builder.Server))
						throw new HostUnreachableException();

					OfflineWarning = false;

					// UploadLogs is async void and is not awaited, so the upload runs alongside
					// this request and its errors never reach this caller.
					if (Builder.IncludeLogs)
						WebLogServicesManager.Instance.UploadLogs(Builder.Server);

					// Trimming both sides of the join leaves exactly one slash, so "S/" and
					// "/api/App/X" become "S/api/App/X".
					var address = Builder.Server.ConnectionURL.TrimEnd('/') + '/' + Builder.Path.TrimStart('/');

					var parameters = await Builder.GetParametersAsync(cancellationToken);

					// ResponseHeadersRead makes SendAsync return once headers arrive, so the body
					// is read later, by the callback or by the discard read, while the response is
					// still open.
					using (var content = new StringContent(JsonConvert.SerializeObject(parameters), Encoding.UTF8, "application/json"))
					using (var message = new HttpRequestMessage(Builder.Method, address) { Content = content })
					using (var response = await HttpManager.HttpClient.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
					{
						// Throws before the callback runs when the status is an error or a login
						// redirect was detected.
						await HttpResponseProcessor.Process(Builder.Server, address, response, cancellationToken);
						if (callbackAsync != null)
							await callbackAsync(response);
						else
							await response.Content.ReadAsStringAsync();
					}
				}
			}
		}

		/// <summary>
		/// The body is deserialized as TResult and then passed through TransformFunction; streaming
		/// and caching options are set on this object before ExecuteAsync.
		/// </summary>
		private class HttpExecutor<TResult, TTransformedResult> : IHttpExecutor<TTransformedResult>
		{
			private readonly HttpBuilder Builder;
			private readonly Func<TResult, TTransformedResult> TransformFunction;
			private bool _streaming;
			private CacheInfo<TTransformedResult> _cacheInfo;

			public HttpExecutor(HttpBuilder builder, Func<TResult, TTransformedResult> transformFunction)
			{
				Builder = builder;
				TransformFunction = transformFunction;
			}

			IHttpExecutor<TTransformedResult> IHttpExecutor<TTransformedResult>.WithStreaming()
			{
				_streaming = true;
				return this;
			}

			IHttpExecutor<TTransformedResult> IHttpExecutor<TTransformedResult>.WithCacheInfo(CacheInfo<TTransformedResult> cacheInfo)
			{
				_cacheInfo = cacheInfo;
				return this;
			}

			/// <summary>
			/// Applies CancelAfter together with the caller's token for typed results.
			/// </summary>
			async Task<TTransformedResult> IHttpExecutor<TTransformedResult>.ExecuteAsync(CancellationToken cancellationToken)
			{
				using var cts = new HttpBuilder.ExecuteCancellationTokenSource(Builder.CancelAfter, cancellationToken);
				// Reassigning the parameter makes every later step, including the cache lookup,
				// use the merged token.
				cancellationToken = cts.Token;

				using (StopWatch.Create(Builder.Path))
				{
					// Non-null only when a cached value exists and either the host is offline or
					// PreferCache is set; offline without a cached value throws inside this call.
					var cachedResult = await GetCachedValueAsync(cancellationToken);
					if (cachedResult != null)
						return cachedResult.Value;

					if (Builder.IncludeLogs)
						WebLogServicesManager.Instance.UploadLogs(Builder.Server);

					var address = Builder.Server.ConnectionURL.TrimEnd('/') + '/' + Builder.Path;

					var parameters = await Builder.GetParametersAsync(cancellationToken);

					using (var content = new StringContent(JsonConvert.SerializeObject(parameters), Encoding.UTF8, "application/json"))
					using (var request = new HttpRequestMessage(Builder.Method, address) { Content = content })
					using (var response = await HttpManager.HttpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
					{
						await HttpResponseProcessor.Process(Builder.Server, address, response, cancellationToken);

						// The transform runs before caching, so the cache stores exactly the value
						// the caller receives.
						var retVal = TransformFunction(await ProcessResponseAsync(response));

						await SetCachedValueAsync(retVal, cancellationToken);

						return retVal;
					}
				}
			}

			private async Task<TResult>ProcessResponseAsync(HttpResponseMessage response)
			{
				TResult retVal;
				if (_streaming)
					retVal = await ProcessStreamedResponseAsync(response);
				else
					retVal = await ProcessNonStreamedResponseAsync(response);

				return retVal;
			}

			/// <summary>
			/// JSON text is deserialized into TResult. An octet-stream body is accepted only when
			/// TResult is byte[]. Any other media type raises an exception naming it.
			/// </summary>
			private async Task<TResult> ProcessNonStreamedResponseAsync(HttpResponseMessage response)
			{
				using (StopWatch.Create("ProcessNonStreamedResponseAsync"))
				{
					switch (response.Content.Headers.ContentType.MediaType.ToLower())
					{
						case "application/json":
							return JsonConvert.DeserializeObject<TResult>(await response.Content.ReadAsStringAsync());
						case "application/octet-stream":
							if (typeof(TResult) == typeof(byte[]))
								return (TResult)(object)(await response.Content.ReadAsByteArrayAsync());
							else if (typeof(TResult) != typeof(byte[]))
								throw new Exception("application/octet-stream can only be processed as byte array");
							break;
					}

					throw new Exception("MediaType '" + response.Content.Headers.ContentType.MediaType + "' not supported");
				}
			}

			/// <summary>
			/// The streamed body is read line by line until a "RESULT:" line, and everything after
			/// that line is deserialized as one JSON value.
			/// </summary>
			private async Task<TResult> ProcessStreamedResponseAsync(HttpResponseMessage response)
			{
				using (StopWatch.Create("ProcessStreamedResponseAsync"))
				{
					if (response.Content.Headers.ContentType.MediaType.ToLower() != "application/json")
						throw new Exception("Only MediaType 'application/json' is supported for streaming");

					using (var stream = await response.Content.ReadAsStreamAsync())
					using (var reader = new StreamReader(stream))
					{
						while (!reader.EndOfStream)
						{
							var line = reader.ReadLine();
							// An "ERROR:" line hands the rest of the stream to the fault parser,
							// which throws the server's fault when it can read one; otherwise the
							// generic exception below is thrown.
							if (line == "RESULT:")
								break;
							else if (line == "ERROR:")
							{
								await HttpResponseProcessor.ProcessStreamRestfulError(response, reader);
								throw new Exception("Error in stream response (undefined error)");
							}
						}

						// Reached when no "RESULT:" line appeared or nothing follows it.
						if (reader.EndOfStream)
							throw new Exception("Error in stream response (no data)");

						return JsonConvert.DeserializeObject<TResult>(await reader.ReadToEndAsync());
					}
				}
			}

			/// <summary>
			/// Offline: a cached value is returned if one exists, otherwise
			/// HostUnreachableException is thrown. Online: the cache is read only when PreferCache
			/// is set. Null means a live request is needed.
			/// </summary>
			private async Task<OfflineCacheManager.CacheObject<TTransformedResult>> GetCachedValueAsync(CancellationToken cancellationToken)
			{
				var preferCache = DoesPreferCache();

				var hostReachable = await NetworkManager.IsHostReachable(Builder.Server);

				OfflineWarning = !hostReachable;

				if (!hostReachable)
				{
					if (IsCacheEnabled())
					{
						var cacheResult = await OfflineCacheManager.Instance.GetAsync<TTransformedResult>(_cacheInfo.Key, cancellationToken);
						if (cacheResult != null)
							return cacheResult;
					}

					throw new HostUnreachableException();
				}
				else if (IsCacheEnabled() && preferCache)
				{
					var cacheResult = await OfflineCacheManager.Instance.GetAsync<TTransformedResult>(_cacheInfo.Key, cancellationToken);
					if (cacheResult != null)
						return cacheResult;
				}

				return null;
			}

			private async Task SetCachedValueAsync(TTransformedResult retVal, CancellationToken cancellationToken)
			{
				if (!IsCacheEnabled())
					return;

				// With no predicate every result is stored; a predicate returning false skips the
				// write.
				var shouldCache = _cacheInfo.ShouldCacheFunc?.Invoke(retVal) ?? true;

				if (!shouldCache)
					return;

				await OfflineCacheManager.Instance.SetAsync(_cacheInfo.Key, retVal, cancellationToken);
			}

			/// <summary>
			/// A null or whitespace key turns off both cache reads and cache writes.
			/// </summary>
			private bool IsCacheEnabled()
			{
				if (_cacheInfo == null)
					return false;

				if (string.IsNullOrWhiteSpace(_cacheInfo.Key))
					return false;

				return true;
			}

			/// <summary>
			/// PreferCache only matters while the host is reachable; offline, a cached value is
			/// used whenever one exists.
			/// </summary>
			private bool DoesPreferCache()
			{
				if (_cacheInfo == null)
					return false;

				return _cacheInfo.PreferCache;
			}
		}

		protected class CacheInfo<TResult>
		{
			public CacheInfo(string key, bool preferCache = false, Func<TResult, bool> shouldCacheFunc = null)
			{
				// Every Path.PathSeparator character (';' on Windows, ':' elsewhere) becomes '_';
				// a null key throws from Replace.
				Key = key.Replace(Path.PathSeparator, '_');
				PreferCache = preferCache;
				ShouldCacheFunc = shouldCacheFunc;
			}

			public string Key { get; private set; }
			public bool PreferCache { get; private set; }
			public Func<TResult, bool> ShouldCacheFunc { get; private set; }
		}

		protected IHttpAuthenticationBuilder PostHttp(string path) => HttpBuilder.Create(path).WithMethod(HttpMethod.Post);
		/// <summary>
		/// PostAPI("Logs/v1/UploadLogs") targets "api/App/Logs/v1/UploadLogs" under the server URL.
		/// </summary>
		protected IHttpAuthenticationBuilder PostAPI(string path) => HttpBuilder.Create("api/App/" + path).WithMethod(HttpMethod.Post);

		protected static async Task<string> GetHttpAsync(string path, CancellationToken cancellationToken = default) => await GetHttpAsync(null, path, cancellationToken);

		/// <summary>
		/// A null server falls back to the session's active server. Status and redirect checks run
		/// first, and only text/html or application/xaml+xml bodies are returned as strings.
		/// </summary>
		protected static async Task<string> GetHttpAsync(IServerConnection server, string path, CancellationToken cancellationToken = default)
		{
			server ??= SessionManager.Instance.ActiveServer;

			var address = $"{server.ConnectionURL.TrimEnd('/')}/{path}";

			HttpResponseMessage response = await HttpManager.HttpClient.GetAsync(address, cancellationToken);
			await HttpResponseProcessor.Process(server, address, response, cancellationToken);

			string retVal;
			switch (response.Content.Headers.ContentType.MediaType.ToLower())
			{
				case "text/html":
					retVal = await response.Content.ReadAsStringAsync();
					break;
				case "application/xaml+xml":
					retVal = await response.Content.ReadAsStringAsync();
					break;
				default:
					throw new Exception("MediaType '" + response.Content.Headers.ContentType.MediaType + "' not supported");
			}

			return retVal;
		}

		/// <summary>
		/// Holds a response together with its original request URL and the final URI the response
		/// came from, including that URI's parsed query, so that each check can throw or save a
		/// moved server URL.
		/// </summary>
		private readonly struct HttpResponseProcessor
		{
			private readonly IServerConnection _server;
			private readonly string _requestUrl;
			private readonly Uri _requestUri;
			private readonly HttpResponseMessage _response;
			private readonly Uri _responseUri;
			private readonly string _responseUrl;
			private readonly NameValueCollection _responseParameters;

			public static ValueTask Process(IServerConnection server, string requestUrl, HttpResponseMessage response, CancellationToken cancellationToken) => new HttpResponseProcessor(server, requestUrl, response).Process(cancellationToken);

			/// <summary>
			/// Has no server or request URL, so only fault parsing from the given reader applies.
			/// </summary>
			public static ValueTask ProcessStreamRestfulError(HttpResponseMessage response, StreamReader reader) => new HttpResponseProcessor(null, null, response).ProcessRestfulErrorResponse(reader);

			private HttpResponseProcessor(IServerConnection server, string requestUrl, HttpResponseMessage response)
			{
				_requestUrl = null;
				_requestUri = null;

				_server = server;
				if (requestUrl != null)
				{
					_requestUrl = requestUrl;
					_requestUri = new Uri(_requestUrl);
				}

				_response = response;
				// This is the URI of the last request sent, which differs from the original
				// address when the handler followed redirects.
				_responseUri = _response.RequestMessage.RequestUri;
				_responseUrl = _responseUri.ToString();
				_responseParameters = System.Web.HttpUtility.ParseQueryString(_responseUri.Query);
			}

			private async ValueTask Process(CancellationToken cancellationToken)
			{
				// The status check comes first, so failed responses throw before any redirect
				// handling. The OAuth check throws before ProcessRedirect, so a login page is
				// never saved as the server's new URL.
				await ProcessResponseStatusCode();
				ProcessOAuthRedirect();
				await ProcessRedirect(cancellationToken);
			}

			private async ValueTask ProcessResponseStatusCode()
			{
				if (_response.IsSuccessStatusCode)
					return;

				// A 500 response first tries to raise the server's own fault; if none is read,
				// HttpResponseException is thrown for every non-success status.
				if (_response.StatusCode == HttpStatusCode.InternalServerError)
					await ProcessRestfulErrorResponse(reader: null);

				throw new HttpResponseException(_requestUrl, _response);
			}

			private async ValueTask ProcessRestfulErrorResponse(StreamReader reader)
			{
				Exception innerException = null;

				try
				{
					string content;
					if (reader == null)
						content = await _response.Content.ReadAsStringAsync();
					else
						content = await reader.ReadToEndAsync();

					var restfulExceptionFault = JsonConvert.DeserializeObject<RestfulException>(content);

					// A parsed fault with a blank Fault field becomes a plain exception carrying
					// its Message. A null parse result leaves nothing to throw.
					if ((restfulExceptionFault != null) && string.IsNullOrWhiteSpace(restfulExceptionFault?.Fault))
						innerException = new Exception(restfulExceptionFault?.Message ?? "Undefined error");
					else
						innerException = restfulExceptionFault;
				}
				catch
				{
				}

				// Read and parse failures are swallowed above, so in that case nothing is thrown
				// here and the caller's own exception follows.
				if (innerException != null)
					throw innerException;
			}

			/// <summary>
			/// Treated as an OAuth login when the final host differs from the requested host and
			/// the final query carries both a client_id and a redirect_uri.
			/// </summary>
			private void ProcessOAuthRedirect()
			{
				if (_requestUri == null)
					return;

				if (_requestUri.Authority.Equals(_responseUri.Authority, StringComparison.CurrentCultureIgnoreCase))
					return;

				if (!GetResponseParameter("client_id", out var clientId))
					return;

				if (!GetResponseParameter("redirect_uri", out var redirectUri))
					return;

				throw new OAuthRequiredException(_responseUri, clientId);
			}

			/// <summary>
			/// When a request ended up under a different base URL, the server's stored URL is
			/// updated to that base.
			/// </summary>
			private async ValueTask ProcessRedirect(CancellationToken cancellationToken)
			{
				if (!IsResponseRedirected())
					return;

				var newServerURL = GetRedirectedServerURL();
				if (newServerURL == null)
					return;

				await ServersManager.Instance.UpdateServerURL(_server as IServer, newServerURL, cancellationToken);
			}

			/// <summary>
			/// Case-insensitive; without a known server no redirect is reported.
			/// </summary>
			private bool IsResponseRedirected() => (_server != null) && !_responseUrl.StartsWith(_server.ConnectionURL, StringComparison.CurrentCultureIgnoreCase);

			/// <summary>
			/// For server "S", request "S/api/x" and final path "T/new/api/x", the requested path
			/// "/api/x" is a suffix, so it is stripped to give "T/new". A final path without that
			/// suffix returns null.
			/// </summary>
			private string GetRedirectedServerURL()
			{
				var requestUrlPath = GetRequestedURLPath();

				if (requestUrlPath == null)
					return null;

				var responseUrlPath = _responseUri.GetLeftPart(UriPartial.Path);
				if (!responseUrlPath.EndsWith(requestUrlPath, StringComparison.OrdinalIgnoreCase))
					return null;

				return responseUrlPath[..^requestUrlPath.Length].TrimEnd('/');
			}

			/// <summary>
			/// Drops as many leading characters as the server URL has, so "S/api/x" with server "S"
			/// gives "/api/x".
			/// </summary>
			private string GetRequestedURLPath()
			{
				if (_server != null && _requestUrl != null)
					return _requestUrl[_server.ConnectionURL.Length..];

				return null;
			}

			private bool GetResponseParameter(string name, out string result)
			{
				// A missing or blank query value counts as absent.
				result = _responseParameters[name];
				return !string.IsNullOrWhiteSpace(result);
			}
		}
	}
}

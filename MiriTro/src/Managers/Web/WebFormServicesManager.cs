/*
 * Wraps the server's Forms/v1 endpoints in a lazily created singleton built on the base class's
 * PostAPI request builder. Each public method chains an auth mode, named parameters, a result type
 * and sometimes cache info, then runs ExecuteAsync with the caller's cancellation token. Server
 * feature flags choose the request shape: compressed or permission-carrying form data, a
 * comma-joined or single object ID, and chunked or single-shot document upload. Payload responses
 * go through ProcessPayload, which decrypts, then decompresses, then decodes UTF-8. Streamed
 * uploads run start, append until the server reports completion, and abort on failure, all sharing
 * one stream and buffer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.ServerModels;
using MiriTro.UI;

namespace MiriTro.Managers.Web
{
	public class WebFormServicesManager : WebServicesManager
	{
		#region Instance / Constructor
		public static WebFormServicesManager Instance => _instance.Value;
		/// <summary>
		/// Lazy&lt;T&gt; built from a factory alone uses ExecutionAndPublication mode, so
		/// concurrent first reads of Instance still create exactly one manager; the private
		/// constructor leaves Instance as the only way to get one.
		/// </summary>
		private static readonly Lazy<WebFormServicesManager> _instance = new Lazy<WebFormServicesManager>(() => new WebFormServicesManager());
		private WebFormServicesManager() { }
		#endregion

		public async Task<FormData> GetFormByName(string formName, CancellationToken cancellationToken = default)
		{
			// Both flags are read once so the parameters sent and the way the response is parsed
			// below always agree.
			bool compress = ServerFeaturesManager.COMPRESS_FORMS.Supports();
			bool permissions = ServerFeaturesManager.OBJECT_PERMISSIONS.Supports();

			IHttpExecutor<FormData> httpExecutor = BuildHttpExecutor();
			return await httpExecutor.WithCacheInfo(BuildCacheInfo()).ExecuteAsync(cancellationToken);

			IHttpTokenBuilder BuildHttpTokenBuilder()
			{
				return PostAPI("Forms/v1/GetFormByName")
					.WithInteractiveAuthToken()
					.WithParameter("FormName", formName)
					.WithParameter("Compress", compress)
					.WithParameter("Permissions", permissions)
					.IncludeLogs();
			}

			IHttpExecutor<FormData> BuildHttpExecutor()
			{
				IHttpTokenBuilder httpTokenBuilder = BuildHttpTokenBuilder();
				// Three shapes: with compression and permissions the response is a
				// FormDataPermissions whose CompressedData is decompressed into FormData; with
				// compression alone it is raw bytes decompressed the same way; otherwise it is
				// FormData directly. Permissions without compression falls into the last case,
				// though the Permissions parameter is still sent.
				IHttpExecutor<FormData> httpExecutor = compress
					? permissions
						? httpTokenBuilder
							.WithTransformedResult<FormDataPermissions, FormData>(formDataPermissions =>
							{
								FormData formData = formDataPermissions.CompressedData.Decompress().DeserializeJSON<FormData>();
								// A null or empty permission map skips the walk; objects whose
								// Object_ID has no entry keep whatever Permission they
								// deserialized with.
								if (formDataPermissions.Permissions?.Any() == true)
								{
									foreach (Panels panel in formData.Forms.Panels)
									{
										foreach (Objects @object in panel.Objects)
										{
											if (formDataPermissions.Permissions.TryGetValue(@object.Object_ID, out ObjectPermissions objectPermissions))
											{
												@object.Permission = objectPermissions;
											}
										}
									}
								}
								return formData;
							})
						: httpTokenBuilder
							.WithTransformedResult<byte[], FormData>(compressedFormData =>
								compressedFormData.Decompress().DeserializeJSON<FormData>())
					: httpTokenBuilder
						.WithResult<FormData>();

				return httpExecutor;
			}

			CacheInfo<FormData> BuildCacheInfo()
			{
				// One cache entry per form name; the predicate returns false for forms flagged
				// IsNewItemForm.
				return new CacheInfo<FormData>($"GetFormByName_{formName}", true, f => !f.Forms.IsNewItemForm);
			}
		}

		public async Task<byte[]> GetGraphic(string graphicName, int preferredSize, CancellationToken cancellationToken = default)
		{
			return await PostAPI("Forms/v1/GetGraphic")
				.WithSilentAuthToken()
				.WithParameter("GraphicName", graphicName)
				.WithParameter("PreferredSize", preferredSize)
				.WithResult<byte[]>()
				.ExecuteAsync(cancellationToken);
		}

		public async Task<byte[]> GetEntityPicture(DataID id, bool thumbnail, CancellationToken cancellationToken = default)
		{
			// A null id short-circuits to a null result without any request.
			return id == null ? null : await PostAPI("Forms/v1/GetEntityPicture")
				.WithSilentAuthToken()
				.WithParameter("ID", id.ToStringWithTableName())
				.WithParameter("Thumbnail", thumbnail)
				.WithResult<byte[]>()
				.ExecuteAsync(cancellationToken);
		}

		/// <summary>
		/// Each image becomes one JObject: entity images send "thumbnail" or an empty string as
		/// size, graphics send their integer PreferredSize, and the server answers with one byte
		/// array per element.
		/// </summary>
		public async Task<byte[][]> GetImages(IEnumerable<MiriTroImageID> images, CancellationToken cancellationToken = default)
		{
			return await PostAPI("Forms/v1/GetImages")
				.WithSilentAuthToken()
				.WithParameter("Images", images
					.Select(i => i.IsEntityImage
						? new JObject
						{
							{ "type", "entity" },
							{ "id", i.EntityID.ToStringWithTableName() },
							{ "size", i.EntityThumbnail ? "thumbnail" : "" }
						}
						: new JObject
						{
							{ "type", "graphic" },
							{ "id", i.ImageName },
							{ "size", i.PreferredSize }
						}))
				.WithResult<byte[][]>()
				.ExecuteAsync(cancellationToken);
		}

		/// <summary>
		/// The response JObject is wrapped in a new HandlerSession; the session passed in is only
		/// sent, not updated here.
		/// </summary>
		public Task<HandlerSession> InvokeHandler(HandlerSession handlerSession, CancellationToken cancellationToken = default)
		{
			return PostAPI("Forms/v1/InvokeHandler")
				.WithInteractiveAuthToken()
				.WithParameter("HandlerSession", handlerSession)
				.WithTransformedResult<JObject, HandlerSession>(r => new HandlerSession(r))
				.ExecuteAsync(cancellationToken);
		}

		/// <summary>
		/// Same request and wrapping as InvokeHandler, with the executor switched to streaming
		/// mode.
		/// </summary>
		public Task<HandlerSession> InvokeHandlerStreamed(HandlerSession handlerSession, CancellationToken cancellationToken = default)
		{
			return PostAPI("Forms/v1/InvokeHandlerStreamed")
				.WithInteractiveAuthToken()
				.WithParameter("HandlerSession", handlerSession)
				.WithTransformedResult<JObject, HandlerSession>(r => new HandlerSession(r))
				.WithStreaming()
				.ExecuteAsync(cancellationToken);
		}

		public Task<MenuGroup[]> GetMenuGroups(CancellationToken cancellationToken = default)
		{
			// Graphics are excluded from the request, and the result is cached under a single
			// fixed key.
			return PostAPI("Forms/v1/GetMenuGroups")
				.WithInteractiveAuthToken()
				.WithParameter("IncludeGraphics", false)
				.WithResult<MenuGroup[]>()
				.WithCacheInfo(new CacheInfo<MenuGroup[]>("GetMenuGroups", true))
				.ExecuteAsync(cancellationToken);
		}

		public async Task<string> GetFormPayload(IMiriTroForm miriTroForm, string itemID, int[] panelIndices, Dictionary<string, string> variables, Dictionary<int, Dictionary<string, string>> panelVariables, bool updateOtherTabRowCount, CancellationToken cancellationToken = default)
		{
			PayloadInfo payloadInfo = await PostAPI("Forms/v1/GetFormPayload")
				.WithInteractiveAuthToken()
				.WithParameter("FormID", miriTroForm.MiriTroFormMembers.FormData.Forms.Form_ID)
				.WithParameter("ItemID", itemID)
				.WithParameter("PanelIndices", panelIndices?.Length > 0 ? panelIndices : null)
				.WithParameter("Variables", variables)
				.WithParameter("PanelVariables", panelVariables)
				.WithParameter("UpdateRowCount", updateOtherTabRowCount)
				.WithResult<PayloadInfo>()
				.ExecuteAsync(cancellationToken);

			return ProcessPayload(payloadInfo);
		}

		public async Task<string> GetObjectsPayload(int[] objectIDList, string itemID, Dictionary<string, string> variables, Dictionary<int, Dictionary<string, string>> panelVariables, CancellationToken cancellationToken = default)
		{
			PayloadInfo payloadInfo = await PostAPI("Forms/v1/GetObjectPayload")
				.WithInteractiveAuthToken()
				.WithParameter("ObjectID", ServerFeaturesManager.GET_OBJECT_PAYLOAD_LIST.Supports() ? string.Join(",", objectIDList) : objectIDList.First().ToString())
				.WithParameter("ItemID", itemID)
				.WithParameter("Variables", variables)
				.WithParameter("PanelVariables", panelVariables)
				.WithResult<PayloadInfo>()
				.ExecuteAsync(cancellationToken);
			return ProcessPayload(payloadInfo);
		}

		public Task<string> GetObjectPayload(int objectID, string itemID, Dictionary<string, string> variables, Dictionary<int, Dictionary<string, string>> panelVariables, CancellationToken cancellationToken = default)
		{
			// Single-ID form of GetObjectsPayload.
			return GetObjectsPayload(new[] { objectID }, itemID, variables, panelVariables, cancellationToken);
		}

		public Task<Dictionary<string, int>> GetFormBadges(CancellationToken cancellationToken = default)
		{
			return PostAPI("Forms/v1/GetFormBadges")
				.WithInteractiveAuthToken()
				.WithResult<Dictionary<string, int>>()
				.ExecuteAsync(cancellationToken);
		}

		public Task<string> InvokeObjectProcedure(int objectEventProcedureID, string[] parameters, string cacheKey, CancellationToken cancellationToken = default)
		{
			return PostAPI("Forms/v1/InvokeObjectProcedure")
				.WithInteractiveAuthToken()
				.WithParameter("ObjectEventProcedureID", objectEventProcedureID)
				.WithParameter("Parameters", parameters)
				.WithResult<string>()
				.WithCacheInfo(!string.IsNullOrWhiteSpace(cacheKey)
					? new CacheInfo<string>($"InvokeObjectProcedure_{cacheKey}")
					: null)
				.ExecuteAsync(cancellationToken);
		}

		public Task SaveFormItemDetails(string payload, CancellationToken cancellationToken = default)
		{
			return PostAPI("Forms/v1/SaveFormItemDetails")
				.WithInteractiveAuthToken()
				.WithParameter("Payload", payload)
				.IncludeLogs()
				.ExecuteAsync(cancellationToken);
		}

		public async Task AbortNewItemForm(int formID, string fkID, string fkColumnName, DataID addedItemID, CancellationToken cancellationToken = default)
		{
			// Without an added item nothing is aborted and no request is made.
			if (addedItemID == null)
				return;

			await PostAPI("Forms/v1/AbortNewItemForm")
				.WithInteractiveAuthToken()
				.WithParameter("FormID", formID)
				.WithParameter("fkID", fkID)
				.WithParameter("fkColumnName", fkColumnName)
				.WithParameter("AddedItemID", addedItemID.ToStringWithTableName())
				.ExecuteAsync(cancellationToken);
		}

		public Task<Language> GetLanguage(CancellationToken cancellationToken = default)
		{
			return PostAPI("Forms/v1/GetLanguage")
				.WithInteractiveAuthToken()
				.WithResult<Language>()
				.WithCacheInfo(new CacheInfo<Language>("GetLanguage", true))
				.ExecuteAsync(cancellationToken);
		}

		public Task UploadEDocument(string itemID, CameraManager.Result cameraResult, CancellationToken cancellationToken = default)
		{
			// The server's streaming capability picks chunked or single-request upload.
			return ServerFeaturesManager.UPLOAD_STREAMING.Supports()
				  ? UploadEDocument_WithStreaming(itemID, cameraResult, cancellationToken)
				  : UploadEDocument_WithoutStreaming(itemID, cameraResult, cancellationToken);
		}

		private async Task UploadEDocument_WithStreaming(string itemID, CameraManager.Result cameraResult, CancellationToken cancellationToken = default)
		{
			using (MemoryStream stream = new MemoryStream(cameraResult.Data))
			{
				// Chunk size for each request: a 250,000-byte file goes as 102,400 in Start,
				// 102,400 in the first Append and 45,200 in the second.
				byte[] buffer = new byte[102400];
				int offset = 0;

				Guid key = await UploadEDocument_Start();
				// An empty key from Start ends the upload quietly, without appending or throwing.
				if (key == Guid.Empty)
					return;

				// Only the append phase is guarded; a failure inside Start propagates without an
				// abort call because no key exists yet.
				try
				{
					// Each Append sends the next chunk; the loop ends when the server returns
					// true. If it keeps returning false after the data runs out, ReadData throws
					// and the abort path runs.
					while (!await UploadEDocument_Append())
					{
					}
				}
				catch (Exception ex)
				{
					await UploadEDocument_Abort();
					// Rethrowing through ExceptionDispatchInfo keeps the original stack trace
					// after the abort request. If the abort itself throws, that exception is what
					// the caller sees.
					ExceptionDispatchInfo.Capture(ex).Throw();
				}

				async Task<Guid> UploadEDocument_Start()
				{
					IHttpTokenBuilder httpTokenBuilder = PostAPI("Forms/v1/UploadEDocument_Start")
						.WithInteractiveAuthToken()
						.WithParameter("ItemID", itemID)
						.WithParameter("FileName", cameraResult.FileName);
					string base64Data = await ReadData();
					return await httpTokenBuilder
						.WithParameter("Data", base64Data)
						.WithParameter("Size", stream.Length)
						.IncludeLogs()
						.WithResult<Guid>()
						.ExecuteAsync(cancellationToken);
				}

				async Task<bool> UploadEDocument_Append()
				{
					IHttpTokenBuilder httpTokenBuilder = PostAPI("Forms/v1/UploadEDocument_Append")
						.WithSilentAuthToken()
						.WithParameter("Key", key);
					string base64Data = await ReadData();
					return await httpTokenBuilder
						.WithParameter("Data", base64Data)
						.WithResult<bool>()
						.ExecuteAsync(cancellationToken);
				}

				Task UploadEDocument_Abort()
				{
					return PostAPI("Forms/v1/UploadEDocument_Abort")
						.WithSilentAuthToken()
						.WithParameter("Key", key)
						.ExecuteAsync(cancellationToken);
				}

				async Task<string> ReadData()
				{
					// Reads into the shared buffer, so each call overwrites the previous chunk,
					// which has already been encoded by then.
					int bytesRead = await stream.ReadAsync(buffer, cancellationToken);
					// Zero bytes means the stream is exhausted; reaching that means the server
					// asked for more data than the file holds.
					if (bytesRead <= 0)
						throw new Exception("Failed to upload file, no data available");

					offset += bytesRead;
					// Only the bytesRead prefix is encoded, so a short final chunk carries no
					// stale bytes from the previous read.
					return Convert.ToBase64String(buffer, 0, bytesRead);
				}
			}
		}

		private async Task UploadEDocument_WithoutStreaming(string itemID, CameraManager.Result cameraResult, CancellationToken cancellationToken = default)
		{
			// The whole file goes base64-encoded in one request, about four thirds of its raw
			// size.
			await PostAPI("Forms/v1/UploadEDocument")
				.WithInteractiveAuthToken()
				.WithParameter("ItemID", itemID)
				.WithParameter("FileName", cameraResult.FileName)
				.WithParameter("Data", Convert.ToBase64String(cameraResult.Data))
				.IncludeLogs()
				.ExecuteAsync(cancellationToken);
		}

		public Task<string> GetXAML(string name, CancellationToken cancellationToken = default)
		{
			// Plain HTTP fetch of a XAML file by name, returned as text.
			return GetHttpAsync($"XAML/{name}.xaml", cancellationToken);
		}

		private string ProcessPayload(PayloadInfo payloadInfo)
		{
			// A missing response or missing data yields an empty string instead of null.
			if (payloadInfo?.Data == null)
				return string.Empty;

			byte[] payloadBytes = payloadInfo.Data;
			// Decryption must come before decompression, matching the reverse of how the server
			// encoded the data; a flag left unset skips its step.
			if (payloadInfo.Encrypted)
				payloadBytes = payloadBytes.Decrypt();

			if (payloadInfo.Compressed)
				payloadBytes = payloadBytes.Decompress();

			return payloadBytes.ToUTF8String();
		}
	}
}

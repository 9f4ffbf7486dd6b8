/*
 * Loads images through three levels: a memory cache supplied by a subclass, a disk cache in a
 * GraphicCache subfolder capped at DISK_CACHE_SIZE, and then a server download. Each fetched
 * result is stored back into both caches. Requests are serialized per cache key, and the clear
 * methods remove entries from both levels. The same file holds an OAuth helper that builds an MSAL
 * public client once and keeps one cached account. It tries a silent token before falling back to
 * a forced interactive login.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiriTro.Interfaces;
using MiriTro.Managers;
using MiriTro.Managers.Caching;
using MiriTro.Managers.Web;
using MiriTro.ServerModels;
using MiriTro.UI;

namespace MiriTro.Services
{
	/// <summary>
	/// TBitmapType is the platform image type. Subclasses supply the memory cache and the
	/// conversion from bytes; the base class does the locking, disk caching and downloading.
	/// </summary>
	public abstract class BitmapService<TBitmapType> where TBitmapType : class
	{
		protected const int MEMORY_CACHE_SIZE = 4194304;//4MB
		
		const int DISK_CACHE_SIZE = 10485760;//10MB

		static readonly string GRAPHIC_CACHE_SUBFOLDER = "GraphicCache";

		readonly byte[] EMPTY_IMAGE_DATA = new byte[0];
		readonly GraphicDiskCache _diskCache = new GraphicDiskCache();
		/// <summary>
		/// Taken with the image's cache key in FetchImage, and held around the whole lookup,
		/// download and store sequence.
		/// </summary>
		readonly KeySemaphoreLockManager _lockManager = new KeySemaphoreLockManager();

		private class GraphicDiskCache : CacheManager
		{
			public GraphicDiskCache() : base(GRAPHIC_CACHE_SUBFOLDER, maxSize: DISK_CACHE_SIZE, cache: true)
			{ }

			public Task<byte[]> GetAsync(string fileName, CancellationToken cancellationToken) => GetBinaryAsync(fileName, cancellationToken);
			
			public Task SetAsync(string fileName, byte[] content, CancellationToken cancellationToken) => base.SetAsync(fileName, content, cancellationToken);
			
			public new void ClearItem(string fileName) => base.ClearItem(fileName);
		}

		class Logger
		{
			static readonly DateTime _startTime = DateTime.Now;

			readonly string _prefix;

			public Logger(MiriTroImageID imageID)
			{
				_prefix = $"{nameof(MiriTroImageID)} - [{imageID}]";
			}

			[Conditional("LOG_ENABLED")]
			public void Log(string message)
			{
			}
		}

		protected abstract void ClearMemoryCacheItem(MiriTroImageID imageID);
		protected abstract void ClearMemoryCache();
		protected abstract ValueTask<TBitmapType> GetMemoryCacheBitmap(MiriTroImageID imageID);
		protected abstract void SetMemoryCacheBitmap(MiriTroImageID imageID, TBitmapType bitmap);
		protected abstract Task<TBitmapType> ConvertToBitmap(byte[] data);
		protected abstract bool ContainsMemoryCacheItem(MiriTroImageID imageID);

		Logger CreateLogger(MiriTroImageID imageID)
		{
			return null;
		}

		async Task<TBitmapType> FetchImage(MiriTroImageID imageID, CancellationToken cancellationToken)
		{
			// With no active server, or no cache key to lock and store under, nothing is fetched
			// and the default, null, is returned.
			if (SessionManager.Instance.ActiveServer == null)
				return default(TBitmapType);
			

			if (string.IsNullOrWhiteSpace(imageID?.CacheKey))
				return default(TBitmapType);

			var log = CreateLogger(imageID);
			
			using (await _lockManager.AquireLockAsync(imageID.CacheKey, cancellationToken).ConfigureAwait(false))
			{
				// The memory check runs after the lock is taken. A caller that waited on the same
				// key can therefore pick up the bitmap the previous holder stored instead of
				// downloading it again.
				var retVal = await GetMemoryCacheBitmap(imageID).ConfigureAwait(false);

				if (retVal == null)
				{
					// A failure anywhere in the disk read, download, conversion or store,
					// including cancellation, is logged and leaves retVal null. Callers then get
					// null instead of an exception.
					try
					{
						byte[] imageData = await _diskCache.GetAsync(imageID.CacheKey, cancellationToken).ConfigureAwait(false);
						if (imageData == null)
						{
							imageData = await DownloadSingleImage(imageID, cancellationToken).ConfigureAwait(false);

							// A null download result becomes an empty array before it is written,
							// so the disk cache and ConvertToBitmap always receive a non-null
							// array.
							imageData = imageData ?? EMPTY_IMAGE_DATA;

							await _diskCache.SetAsync(imageID.CacheKey, imageData, cancellationToken).ConfigureAwait(false);
						}
						else
						{
							log.Log($"{imageID} --> Disk Image !!!!!!!!!!!!!!!!!!!!!");
						}

						retVal = await ConvertToBitmap(imageData);
						
						SetMemoryCacheBitmap(imageID, retVal);
					}
					catch (Exception ex)
					{
						LogManager.Error(ex, $"Failed to get graphic [{imageID}]");
					}
				}
				else
					log.Log($"{imageID} --> Memory Cache image !!!!!!!!!!!!!!!!!!!!!");

				return retVal;
			}
		}

		Task<byte[]> DownloadSingleImage(MiriTroImageID imageID, CancellationToken cancellationToken)
		{
			Task<byte[]> downloadTask;

			// Entity images are requested by entity ID and thumbnail flag; all other images by
			// name and preferred size.
			if (imageID.IsEntityImage)
				downloadTask = WebFormServicesManager.Instance.GetEntityPicture(imageID.EntityID, imageID.EntityThumbnail, cancellationToken);
			else
				downloadTask = WebFormServicesManager.Instance.GetGraphic(imageID.ImageName, imageID.PreferredSize, cancellationToken);

			return downloadTask;
		}

		public void ClearEntityPicture(DataID id)
		{
			void ClearCache(MiriTroImageID imageID)
			{
				ClearMemoryCacheItem(imageID);
				_diskCache.ClearItem(imageID.CacheKey);
			}

			if (id == null)
				return;

			try
			{
				// Both ForEntity variants, true and false, are cleared, so either stored form of
				// the entity's picture leaves memory and disk. Errors are ignored.
				ClearCache(MiriTroImageID.ForEntity(id, true));
				ClearCache(MiriTroImageID.ForEntity(id, false));
			}
			catch { }
		}

		public void Clear()
		{
			try
			{
				// Memory is cleared first, then disk. An exception ends the clear silently, so a
				// failure in the memory step leaves the disk cache untouched.
				ClearMemoryCache();
				_diskCache.Clear();
			}
			catch { }
		}

		public long GetTotalDiskSize()
		{
			return _diskCache.GetCacheSize();
		}

		#region Public Methods

		public async Task<TBitmapType> GetBitmapData(MiriTroImageSource source, CancellationToken cancellationToken)
		{
			return await FetchImage(source.ImageID, cancellationToken);
		}

		/// <summary>
		/// Being async void, this returns to the caller at the first await and never passes back a
		/// result or an exception. An image already in memory is skipped without taking the lock.
		/// </summary>
		public async void PreFetchImage(MiriTroImageSource source)
		{
			if (!ContainsMemoryCacheItem(source.ImageID))
				await FetchImage(source.ImageID, CancellationToken.None);
		}

		#endregion
	}
	/// <summary>
	/// Keeps one MSAL client and the selected account between calls; ClearTokenCache resets both so
	/// the next Authenticate starts over.
	/// </summary>
	public class OAuthService : IOAuth
	{
		static readonly object _lockObj = new object();
		Microsoft.Identity.Client.IPublicClientApplication _clientApplication;
		Microsoft.Identity.Client.IAccount _account;
		bool _clearAccounts;

		protected virtual Microsoft.Identity.Client.PublicClientApplicationBuilder BuildClientApplication(Microsoft.Identity.Client.PublicClientApplicationBuilder builder)
		{
			return builder;
		}

		class OAuthLogger : Microsoft.IdentityModel.Abstractions.IIdentityLogger
		{
			Microsoft.IdentityModel.Abstractions.EventLogLevel _minLogLevel;
			/// <summary>
			/// Above 2000 the minimum becomes Warning; otherwise it stays at the enum's default
			/// value.
			/// </summary>
			public OAuthLogger(int logLevel)
			{
				if (logLevel > 2000)
					_minLogLevel = Microsoft.IdentityModel.Abstractions.EventLogLevel.Warning;
			}

			public bool IsEnabled(Microsoft.IdentityModel.Abstractions.EventLogLevel eventLogLevel)
			{
				// A level passes when its numeric value is at or below the minimum, which for
				// EventLogLevel means the same severity or more severe.
				return (int)eventLogLevel <= (int)_minLogLevel;
			}

			public void Log(Microsoft.IdentityModel.Abstractions.LogEntry entry)
			{
				if (entry.EventLogLevel == Microsoft.IdentityModel.Abstractions.EventLogLevel.Warning)
					Managers.LogManager.Warning(entry.Message, true);
			}
		}

		public async Task<Microsoft.Identity.Client.AuthenticationResult> Authenticate(
			string authority,
			string resourceURI,
			string clientID,
			string redirectURI,
			int? logLevel,
			System.Threading.CancellationToken cancellationToken)
		{
			// Order matters: the client must exist before accounts are read, and the account must
			// be chosen before the silent attempt.
			InitClientApplication(authority, clientID, redirectURI, logLevel);
			await InitAccountAsync();

			return await AcquireToken(resourceURI, cancellationToken);
		}

		async Task<Microsoft.Identity.Client.AuthenticationResult> TryAcquireTokenSilent(string[] scope, System.Threading.CancellationToken cancellationToken)
		{
			// With no account there is nothing to renew silently, and returning null sends
			// AcquireToken to the interactive path.
			if (_account == null)
				return null;

			try
			{
				var authResult = await _clientApplication.AcquireTokenSilent(
					scope,
					_account)
					.ExecuteAsync(cancellationToken);

				return authResult;
			}
			catch (Microsoft.Identity.Client.MsalUiRequiredException)
			{
				// MSAL asking for user interaction is not treated as an error: null triggers the
				// interactive fallback, and every other exception propagates.
				return null;
			}
			catch
			{
				throw;
			}
		}

		async Task<Microsoft.Identity.Client.AuthenticationResult> AcquireToken(string resourceURI, System.Threading.CancellationToken cancellationToken)
		{
			var scope = new[] { resourceURI.ToLower() + "/.default" };
			var retVal = await TryAcquireTokenSilent(scope, cancellationToken);

			if (retVal == null)
			{
				retVal = await AcquireTokenInteractive(scope, cancellationToken) ?? throw new Exception("Failed to authenticate, received null token");

				// The account from the interactive login is kept so later calls can succeed
				// silently.
				_account = retVal.Account;
			}

			return retVal;
		}

		async Task<Microsoft.Identity.Client.AuthenticationResult> AcquireTokenInteractive(string[] scope, System.Threading.CancellationToken cancellationToken)
		{
			try
			{
				// ForceLogin makes the user sign in again even when a session exists; a cancel by
				// the user surfaces as AbortLoginException.
				return await _clientApplication.AcquireTokenInteractive(scope)
					.WithUseEmbeddedWebView(true)
					.WithPrompt(Microsoft.Identity.Client.Prompt.ForceLogin)
					.ExecuteAsync(cancellationToken);
			}
			catch (Microsoft.Identity.Client.MsalException ex) when (ex.ErrorCode == "authentication_canceled")
			{
				throw new AbortLoginException();
			}
		}

		void InitClientApplication(string authority, string clientID, string redirectURI, int? logLevel)
		{
			// Built only once. Later calls reuse the client and ignore their new arguments until
			// ClearTokenCache drops it.
			if (_clientApplication != null)
				return;

			//Remove ADFS from authority as it is no longer needed with the new OAuth lib
			if (authority.EndsWith("/adfs", StringComparison.OrdinalIgnoreCase))
				authority = authority.Substring(0, authority.Length - 5);

			var builder = BuildClientApplication(Microsoft.Identity.Client.PublicClientApplicationBuilder.Create(clientID)
				.WithAuthority(authority, true)
				.WithRedirectUri(redirectURI));

			if (logLevel != null)
				builder.WithLogging(new OAuthLogger(logLevel.Value));

			_clientApplication = builder.Build();
		}

		async Task InitAccountAsync()
		{
			var accounts = (await _clientApplication.GetAccountsAsync())?.ToList();

			// Keeps the first cached account and removes the rest. When a clear was requested, all
			// of them are removed and none is selected.
			_account = accounts?.FirstOrDefault();

			if (accounts?.Count > 0)
			{
				foreach (var account in accounts)
					if (_clearAccounts || account != _account)
						await _clientApplication.RemoveAsync(account);

				if (_clearAccounts)
					_account = null;
			}

			// The clear request is used up here, so it affects only one Authenticate call.
			_clearAccounts = false;
		}

		public void ClearTokenCache()
		{
			lock (_lockObj)
			{
				// Dropping the client makes the next Authenticate rebuild it. The flag makes
				// InitAccountAsync remove every cached account, so that login goes interactive.
				_account = null;
				_clientApplication = null;
				_clearAccounts = true;
			}
		}
	}
}

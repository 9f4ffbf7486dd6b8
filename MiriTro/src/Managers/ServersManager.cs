/*
 * Keeps the app's list of saved server connections and persists each one as an Account in secure
 * storage under the Accounts service ID. Init loads the stored accounts once, wraps each in the
 * nested Server class and publishes the singleton, so Instance is null until Init has finished.
 * Server stores almost all of its state as strings in Account.Properties. Public methods that
 * change a server take the single-slot semaphore, edit the Server, then call the private
 * SaveServer, which writes to storage and adds the server to the in-memory list if it is new.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiriTro.Interfaces;
using MiriTro.ServerModels;
using MiriTro.Utilities;

namespace MiriTro.Managers
{
	public class ServersManager
	{
		/// <summary>
		/// Stays null until Init assigns it, so Instance must not be used before Init completes.
		/// </summary>
		static ServersManager _instance;
		List<Server> _servers;

		public static ServersManager Instance => _instance;
		/// <summary>
		/// A count of one lets one locked operation run at a time. SemaphoreSlim is not reentrant,
		/// so a locked method must call the private SaveServer and never another locked public
		/// method, or it will wait on itself.
		/// </summary>
		readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1);

		private ServersManager()
		{
		}

		public static async Task Init(CancellationToken cancellationToken = default)
		{
			var serversMgr = new ServersManager();
			var accounts = await SecureStorageAccountStore.FindAccountsForService(AccountStoreServiceID.Accounts, cancellationToken);
			// A null result from storage gives an empty list. Cloud_Unused entries are dropped,
			// and the rest are sorted by their persisted Sequence, so the list keeps the order in
			// which servers were first saved.
			serversMgr._servers = (from ac in accounts ?? Enumerable.Empty<Account>()
												 select (new Server(ac))
												 ).Where(s => s.ServerType != ServerTypes.Cloud_Unused).OrderBy(s => s.Sequence).ToList();

			// Assigned last, so callers never see a manager whose list is still being built.
			_instance = serversMgr;
		}

		IServer FindServerByID(string id)
		{
			// The ID is a GUID string, compared without regard to case.
			return (from s in _servers
							where string.Equals(s.ID, id, StringComparison.CurrentCultureIgnoreCase)
							select s).FirstOrDefault();
		}

		IServer FindServer(ServerTypes serverType, string serverName, string premiseUrl, string userName)
		{
			var fullServerName = FormatServerName(serverType, serverName, premiseUrl, userName);
			return (from s in _servers
							where string.Equals(s.ToString(), fullServerName, StringComparison.CurrentCultureIgnoreCase)
							select s).FirstOrDefault();
		}

		public List<IServer> GetServers()
		{
			using (this._semaphoreSlim.WaitRelease())
				return (from s in _servers
								select (IServer)s).ToList();
		}

		public IServer NewServer(ServerTypes serverType, AppLinkServerInfo appLinkServerInfo = null)
		{
			var server = new Server(serverType);
			if (appLinkServerInfo != null)
			{
				// Each field from the link is applied only when it is not blank, so the defaults
				// set by the Server constructor stay otherwise.
				if (!string.IsNullOrWhiteSpace(appLinkServerInfo.Description)) server.ServerName = appLinkServerInfo.Description;
				if (!string.IsNullOrWhiteSpace(appLinkServerInfo.URL)) server.PremiseUrl = appLinkServerInfo.URL;

				// Note that the password can never be overridden this way
				if (!string.IsNullOrWhiteSpace(appLinkServerInfo.Username)) server.SetCredentials(appLinkServerInfo.Username, "", true);
			}
			return server;
		}

		public IServer NewServer(ServerTypes serverType)
		{
			// Returns an unsaved server. It is not added to the list until it is saved.
			var server = new Server(serverType);
			return server;
		}

		public async Task DeleteServer(IServer server, CancellationToken cancellationToken = default)
		{
			using (await this._semaphoreSlim.WaitReleaseAsync(cancellationToken))
			{
				try // Trying to delete a server that was never saved will throw an exception - Don't care... nothing to delete
				{
					// Removes the server from storage first, then from the list below, matching by
					// ID so a copy with the same ID is also removed.
					await SecureStorageAccountStore.Delete((server as Server).Account, AccountStoreServiceID.Accounts, cancellationToken);
				}
				catch { }

				var server2 = FindServerByID(server.ID) as Server;
				if (server2 != null)
					_servers.Remove(server2);
			}
		}

		public async Task SaveServer(IServer server, string serverName, string url, string userName, string password, CancellationToken cancellationToken = default)
		{
			using (await this._semaphoreSlim.WaitReleaseAsync(cancellationToken))
			{
				// Checks run in order: type, then a non-blank URL, then duplicates. A match is a
				// duplicate only when its ID differs, so saving an existing server under its own
				// details is allowed.
				if (server.ServerType == ServerTypes.Cloud_Unused) throw new NotSupportedException("Server type not supported");

				if (string.IsNullOrWhiteSpace(url)) throw new ValidationException(LocalizationManager.t("Must specify a URL"));
				if (FindServer(server.ServerType, serverName, url, userName) is IServer sameSrvr && !string.Equals(sameSrvr.ID, server.ID, StringComparison.CurrentCultureIgnoreCase))
					throw new ValidationException(LocalizationManager.t("Duplicate server info"));

				(server as Server).ServerName = serverName;
				(server as Server).PremiseUrl = url;
				(server as Server).SetCredentials(userName, password, true);

				// Calls the private overload, which does not lock, because the semaphore is
				// already held here.
				await SaveServer(server, cancellationToken);
			}
		}

		/// <summary>
		/// Updates the server's URL with the specified value
		/// </summary>
		public async Task UpdateServerURL(IServer server, string url, CancellationToken cancellationToken)
		{
			using (await this._semaphoreSlim.WaitReleaseAsync(cancellationToken))
			{
				(server as Server).PremiseUrl = url;
				await SaveServer(server, cancellationToken);
			}
		}

		/// <summary>
		/// True only for Premise servers whose credentials are SQL. With no userName the server's
		/// stored type is used, and otherwise the type comes from the given name, so "DOM\\bob"
		/// gives Windows and false.
		/// </summary>
		public bool CanChangePassword(IServer server, string userName = null) =>
			(server?.ServerType == ServerTypes.Premise && (userName == null ? server?.CredentialType : GetCredentialType(userName)) == CredentialTypes.SQL);

		/// <summary>
		/// Any backslash means a Windows account, and a null name counts as SQL.
		/// </summary>
		static CredentialTypes GetCredentialType(string userName) => (userName ?? "").Contains("\\") ? CredentialTypes.Windows : CredentialTypes.SQL;

		async Task SaveServer(IServer server, CancellationToken cancellationToken)
		{
			// The sequence is set before the save so that it is stored. A value of 0 marks a
			// server that has never been saved.
			if ((server as Server).Sequence == 0) (server as Server).Sequence = GetNextSequence();
			await SecureStorageAccountStore.Save((server as Server).Account, AccountStoreServiceID.Accounts, cancellationToken);

			// Adds the server only when its ID is not already listed, so saving an existing server
			// again leaves the list unchanged.
			if (FindServerByID(server.ID) == null) _servers.Add(server as Server);
		}

		private int GetNextSequence()
		{
			int nextSequence;
			// With an empty list the first value is 1. Otherwise it is one above the highest, e.g.
			// sequences 1 and 3 give 4, and gaps left by deletes are not reused.
			if (_servers.Count == 0)
				nextSequence = 1;
			else
				nextSequence = _servers.Select(s => s.Sequence).Max() + 1;
			return nextSequence;
		}

		public IServer GetLoggedOnServer() => (from s in _servers
																					 where s.LoginState == LoginStates.LoggedOn
																					 select s).FirstOrDefault();

		public async Task SetLoggedOnServer(IServer server, CancellationToken cancellationToken)
		{
			using (await this._semaphoreSlim.WaitReleaseAsync(cancellationToken))
			{
				// Saves only when the state changes, which avoids a storage write when the state
				// is set again to the same value.
				if (server != null)
					if ((server as Server).LoginState != LoginStates.LoggedOn)
					{
						(server as Server).LoginState = LoginStates.LoggedOn;
						await SaveServer(server, cancellationToken);
					}
			}
		}

		public async Task SetAttemptingLoginServer(IServer server, CancellationToken cancellationToken)
		{
			using (await this._semaphoreSlim.WaitReleaseAsync(cancellationToken))
			{
				if (server != null)
					if ((server as Server).LoginState != LoginStates.Attempting)
					{
						(server as Server).LoginState = LoginStates.Attempting;
						await SaveServer(server, cancellationToken);
					}
			}
		}

		public IServer DuplicateServer(IServer server)
		{
			// The copy gets a fresh GUID and sequence 0, so saving it adds a new entry instead of
			// replacing the source.
			var server2 = new Server(server.ServerType)
			{
				ServerName = server.ServerName,
				PremiseUrl = server.PremiseUrl
			};
			// Credentials are copied only when the source stores them. Unsaved in-memory
			// credentials are not carried over.
			if (server.CredentialsSaved) server2.SetCredentials(server.UserName, server.Password, true);
			return server2;
		}

		public async Task ClearLoggedOnServer(IServer server, CancellationToken cancellationToken)
		{
			using (await this._semaphoreSlim.WaitReleaseAsync(cancellationToken))
			{
				if (server != null)
					if ((server as Server).LoginState != LoginStates.LoggedOut)
					{
						(server as Server).LoginState = LoginStates.LoggedOut;
						await SaveServer(server, cancellationToken);
					}
			}
		}

		public async Task SetOAuthInfo(IServer server, OAuthInfo oauthInfo, CancellationToken cancellationToken)
		{
			using (await this._semaphoreSlim.WaitReleaseAsync(cancellationToken))
			{
				if (server != null)
				{
					(server as Server).OAuthInfo = oauthInfo;
					if (oauthInfo != null)
					{
						// A LogLevel in the OAuth info sets the global log level, not just this
						// server's.
						if (oauthInfo.LogLevel is int logLvl)
							LogManager.LogLevel = logLvl;
					}
					await SaveServer(server, cancellationToken);
				}
			}
		}

		public async Task SetCredentials(IServer server, string userName, string password, CancellationToken cancellationToken = default)
		{
			using (await this._semaphoreSlim.WaitReleaseAsync(cancellationToken))
			{
				if (server != null)
				{
					(server as Server).SetCredentials(userName, password, server.CredentialsSaved);
					if (server.CredentialsSaved)
						await SaveServer(server, cancellationToken);
				}
			}
		}

		static string FormatServerName(IServer server, bool showUserName)
		{
			var description = server.ServerName;
			// A server with no name shows the login session's description, or else its database
			// name, but only when it is the active server of a logged-in session.
			if (string.IsNullOrWhiteSpace(server.ServerName) && SessionManager.Instance.IsLoggedIn && SessionManager.Instance.ActiveServer == server)
			{
				description = SessionManager.Instance.LoginSession?.ServerDescription;
				if (string.IsNullOrWhiteSpace(description))
					description = SessionManager.Instance.LoginSession?.DatabaseName;
			}
			return FormatServerName(server.ServerType, description, server.PremiseUrl, (server.CredentialsSaved && showUserName) ? server.UserName : "");
		}

		static string FormatServerName(ServerTypes serverType, string serverName, string premiseUrl, string userName)
		{
			// A blank name falls back to the URL, and a non-blank user name is put in front with
			// "@".
			if (string.IsNullOrWhiteSpace(serverName)) serverName = premiseUrl;
			return string.IsNullOrWhiteSpace(userName) ? serverName : userName + "@" + serverName;
		}

		/// <summary>
		/// Adapts an Account to IServer: ID is Account.Username, while the login user name,
		/// password, URL, state, sequence, type and OAuth fields are Properties entries. Unsaved
		/// credentials live only in _userName and _password.
		/// </summary>
		class Server : IServer, IServerConnection
		{
			const string ACCOUNT_USER_NAME_KEY = "ID";
			const string ACCOUNT_SERVER_NAME_KEY = "ServerName";
			const string ACCOUNT_STATE_KEY = "State";
			const string ACCOUNT_PASSWORD_KEY = "Password";
			const string ACCOUNT_URL_KEY = "URL";
			const string ACCOUNT_SEQUENCE_KEY = "Sequence";
			const string ACCOUNT_SERVER_TYPE_KEY = "ServerType";
			const string ACCOUNT_OAUTH_AUTHORITY = "OAuth_Authority";
			const string ACCOUNT_OAUTH_CLIENTID = "OAuth_ClientID";
			const string ACCOUNT_OAUTH_REDIRECTURI = "OAuth_RedirectURI";
			const string ACCOUNT_OAUTH_RESOURCEURI = "OAuth_ResourceURI";

			string _userName;
			string _password;

			public Account Account { get; private set; }

			public string ID
			{
				get { return Account.Username; }
				set { Account.Username = (value ?? "").Trim(); }
			}

			public string ServerName
			{
				get { return GetProperty(ACCOUNT_SERVER_NAME_KEY, ""); }
				set { SetProperty(ACCOUNT_SERVER_NAME_KEY, (value ?? "").Trim()); }
			}

			/// <summary>
			/// Saved credentials are read from the account, and unsaved ones from the fields set by
			/// SetCredentials.
			/// </summary>
			public string UserName => CredentialsSaved ? GetProperty(ACCOUNT_USER_NAME_KEY, "") : _userName;

			public string PremiseUrl
			{
				get { return GetProperty(ACCOUNT_URL_KEY, ""); }
				set { SetPremiseURL(value); }
			}

			public string Password => CredentialsSaved ? GetProperty(ACCOUNT_PASSWORD_KEY, "") : _password;

			public LoginStates LoginState
			{
				get { return GetProperty(ACCOUNT_STATE_KEY, LoginStates.LoggedOut); }
				set { SetProperty(ACCOUNT_STATE_KEY, value); }
			}

			public int Sequence
			{
				get { return GetProperty(ACCOUNT_SEQUENCE_KEY, 0); }
				set { SetProperty(ACCOUNT_SEQUENCE_KEY, value); }
			}

			public ServerTypes ServerType
			{
				get { return GetProperty(ACCOUNT_SERVER_TYPE_KEY, ServerTypes.Premise); }
				set { SetProperty(ACCOUNT_SERVER_TYPE_KEY, value); }
			}

			/// <summary>
			/// Credentials count as saved whenever a non-blank user name is stored in the account.
			/// </summary>
			public bool CredentialsSaved => !string.IsNullOrWhiteSpace(GetProperty(ACCOUNT_USER_NAME_KEY, ""));

			public string DisplayServerName => FormatServerName(this, false);

			public string ConnectionURL
			{
				get
				{
					switch (ServerType)
					{
						case ServerTypes.Premise: return PremiseUrl;
						case ServerTypes.PremiseOAuth: return PremiseUrl;
						// Only the two premise types have a connection URL, and any other type
						// throws.
						default: throw new ArgumentOutOfRangeException("ServerType not supported");
					}
				}
			}

			public CredentialTypes CredentialType => GetCredentialType(UserName);

			public Server(ServerTypes serverType)
			{
				// Writes every default into the account so that a new server stores a full set of
				// keys.
				Account = new Account();
				ID = Guid.NewGuid().ToString();
				LoginState = LoginStates.LoggedOut;
				ServerName = "";
				Account.Properties[ACCOUNT_PASSWORD_KEY] = "";
				PremiseUrl = "";
				Account.Properties[ACCOUNT_USER_NAME_KEY] = "";
				Sequence = 0;
				ServerType = serverType;
			}

			public Server(Account account)
			{
				// Wraps a stored account as it is, so keys that are missing fall back to the
				// defaults in the getters.
				Account = account;
			}

			public void SetCredentials(string userName, string password, bool save)
			{
				_userName = userName;
				_password = password;
				if (save)
				{
					// Saved user names turn '/' into '\\', so "DOM/bob" is stored as "DOM\\bob"
					// and then counts as a Windows credential. Saved passwords are trimmed.
					Account.Properties[ACCOUNT_USER_NAME_KEY] = (userName ?? "").Replace('/', '\\');
					Account.Properties[ACCOUNT_PASSWORD_KEY] = (password ?? "").Trim();
				}
				else
				{
					// Not saving clears any stored credentials, so CredentialsSaved becomes false.
					Account.Properties[ACCOUNT_USER_NAME_KEY] = "";
					Account.Properties[ACCOUNT_PASSWORD_KEY] = "";
				}
			}

			public override string ToString()
			{
				return FormatServerName(this, true);
			}

			bool _oauthLoaded = false;
			OAuthInfo _oauthInfo;
			public OAuthInfo OAuthInfo
			{
				get
				{
					// Handle lazy loading
					if (!_oauthLoaded)
					{
						// Reads the stored fields once. If they do not form valid info, the
						// property stays null and is not read again.
						var oauthInfo = new OAuthInfo()
						{
							Authority = GetProperty(ACCOUNT_OAUTH_AUTHORITY, (string)null),
							ClientID = GetProperty(ACCOUNT_OAUTH_CLIENTID, (string)null),
							RedirectURI = GetProperty(ACCOUNT_OAUTH_REDIRECTURI, (string)null),
							ResourceURI = GetProperty(ACCOUNT_OAUTH_RESOURCEURI, (string)null)
						};
						if (oauthInfo.IsValid())
							_oauthInfo = oauthInfo;
						_oauthLoaded = true;
					}
					return _oauthInfo;
				}
				set
				{
					// Null removes all four keys instead of storing empty values.
					if (value is null)
					{
						RemoveProperty(ACCOUNT_OAUTH_AUTHORITY);
						RemoveProperty(ACCOUNT_OAUTH_CLIENTID);
						RemoveProperty(ACCOUNT_OAUTH_REDIRECTURI);
						RemoveProperty(ACCOUNT_OAUTH_RESOURCEURI);
					}
					else
					{
						SetProperty(ACCOUNT_OAUTH_AUTHORITY, value.Authority);
						SetProperty(ACCOUNT_OAUTH_CLIENTID, value.ClientID);
						SetProperty(ACCOUNT_OAUTH_REDIRECTURI, value.RedirectURI);
						SetProperty(ACCOUNT_OAUTH_RESOURCEURI, value.ResourceURI);
					}
					_oauthInfo = value;
				}
			}

			#region Useful functions
			T GetProperty<T>(string key, T defaultValue)
			{
				var value = defaultValue;
				if (Account.Properties.ContainsKey(key))
					try
					{
						// Enums are stored as their int value, so they are converted through int.
						// Any conversion error quietly returns the default.
						if (typeof(T).IsEnum)
							value = (T)((object)Utilities.Helpers.ChangeType<int>(Account.Properties[key]));
						else
							value = Utilities.Helpers.ChangeType<T>(Account.Properties[key]);
					}
					catch { }
				return value;
			}

			void SetProperty(string key, object value)
			{
				// Writes enums as their int value so that GetProperty can read them back.
				Account.Properties[key] = ((value.GetType().IsEnum ? (int)value : value)).ToString();
			}

			void RemoveProperty(string key)
			{
				if (Account.Properties.ContainsKey(key)) Account.Properties.Remove(key);
			}

			void SetPremiseURL(string value)
			{
				var fixedUrl = (value ?? "").Trim();
				if (!string.IsNullOrWhiteSpace(fixedUrl) && !fixedUrl.ToLower().StartsWith("http://") && !fixedUrl.ToLower().StartsWith("https://")) fixedUrl = "http://" + fixedUrl;
				SetProperty(ACCOUNT_URL_KEY, fixedUrl);
			}
			#endregion
		}

		/// <summary>
		/// Stored as ints 0, 1 and 2. A server with no stored state reads as LoggedOut.
		/// </summary>
		enum LoginStates { LoggedOut, Attempting, LoggedOn }
	}

	/// <summary>
	/// Carries no message or data of its own, so callers can only tell it apart by its type.
	/// </summary>
	public class AbortLoginException : Exception
	{
		public AbortLoginException() { }
	}
}

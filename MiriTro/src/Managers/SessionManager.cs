/*
 * Keeps one app-wide login state: the active server, the LoginSession obtained from the server or
 * restored from settings, and an OAuth access token. Init must run first, since it creates the
 * instance behind Instance and restores the server marked as logged on. PerformLogin,
 * EnsureLoggedIn and the RecreateSession overloads all go through LoginActiveServer and then
 * InitSession, which reuses the JSON session kept in SettingsManager.LastSession or asks
 * WebAuthServicesManager to log in, then marks the server as logged on and loads the user's
 * language. GenerateServerToken packs user, session and device details into an encrypted token,
 * while SetupAuthorization adds the OAuth bearer header.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Threading;
using Xamarin.Forms;
using Newtonsoft.Json;
using Microsoft.Identity.Client;
using Newtonsoft.Json.Linq;
using System.Globalization;

using MiriTro.Interfaces;
using MiriTro.Managers.Web;
using MiriTro.UI.Pages;
using MiriTro.UI.Objects;
using MiriTro.ServerModels;
using MiriTro.UI.Navigation;
using MiriTro.Managers.Caching;
using MiriTro.Utilities;

namespace MiriTro.Managers
{
    public class SessionManager
    {
        /// <summary>
        /// Only the numeric values are written into the token's DeviceType field, so with default
        /// numbering NA is 0, Android 1 and iOS 2, and reordering the members changes what is sent.
        /// </summary>
        enum DeviceTypes
        {
            NA,
            Android,
            iOS
        }

        /// <summary>
        /// Stays null until Init runs, so Instance returns null before that.
        /// </summary>
        private static SessionManager _instance = null;
		public static SessionManager Instance { get { return _instance; } }

        /// <summary>
        /// Set only by EnsureOAuthAuthenticated and cleared by ClearSession; it is read by
        /// SetupAuthorization and copied into the JWT field of generated tokens.
        /// </summary>
        private string _accessToken = null;

        public LoginSession LoginSession { get; private set; } = null;
		public IServer ActiveServer { get; private set; } = null;
        public bool IsLoggedIn => LoginSession != null;
        public string ServerVersion => LoginSession?.Version ?? LocalizationManager.t("N/A");
        public string DBVersion => LoginSession?.DBVersion.ToString() ?? LocalizationManager.t("N/A");

        /// <summary>
        /// PerformLogout uses this to decide whether to call the server logout.
        /// </summary>
        bool HasSession => !string.IsNullOrWhiteSpace(LoginSession?.SessionID);
        /// <summary>
        /// False when ActiveServer is null, because a null server type never equals Premise; true
        /// only for Premise servers whose CredentialsSaved is false.
        /// </summary>
        bool ShouldPromptForCredentials => ActiveServer?.ServerType == ServerTypes.Premise && ActiveServer?.CredentialsSaved == false;

        /// <summary>
        /// The private constructor means the only instance is the one Init creates.
        /// </summary>
        private SessionManager()
		{
        }

        /// <summary>
        /// Later calls return at once, so only the first call's cancellation token and server
        /// restore take effect.
        /// </summary>
        public static async Task Init(CancellationToken cancellationToken = default)
		{
            if (Instance != null)
                return;

			_instance = new SessionManager();
			await Instance.LoadActiveServer(cancellationToken);
		}

		/// <summary>
		/// All RecreateSession overloads pass false for the update check; this one also keeps the
		/// cache and is not silent.
		/// </summary>
		public Task RecreateSession(CancellationToken cancellationToken = default)
        {
            return RecreateSession(false, false, cancellationToken);
		}

		public Task RecreateSessionSilent(CancellationToken cancellationToken = default)
        {
            return RecreateSession(false, true, cancellationToken);
        }

        public Task RecreateSession(bool clearCache, CancellationToken cancellationToken)
        {
            return RecreateSession(clearCache, false, cancellationToken);
        }

        /// <summary>
        /// ClearSession empties LastSession first, so InitSession cannot reuse the stored session
        /// and must perform a fresh server login.
        /// </summary>
        async Task RecreateSession(bool clearCache, bool silent, CancellationToken cancellationToken)
        {
            ClearSession();
            await LoginActiveServer(clearCache, silent, false, cancellationToken);
        }

        /// <summary>
        /// When ActiveServer is null, LoginActiveServer returns without creating a session, so
        /// IsLoggedIn stays false and no toast is shown.
        /// </summary>
        public async Task EnsureLoggedIn(CancellationToken cancellationToken = default)
		{
			if (IsLoggedIn)
				return;
			
			await LoginActiveServer(false, false, true, cancellationToken);
			if (IsLoggedIn)
				ShowConnectedToast();
		}

		/// <summary>
		/// ActiveServer is set before the prompt because the prompt saves the entered credentials
		/// onto it; if a session already exists, the login is skipped but the main menu is still
		/// shown.
		/// </summary>
		public async Task PerformLogin(IMiriTroPage miriTroPage, IServer server, CancellationToken cancellationToken = default)
		{
			try
			{
				if (LoginSession == null)
				{
					ActiveServer = server;

					await TryPromptForCredentials(miriTroPage, cancellationToken);

					// Activates the active server
					await LoginActiveServer(true, false, true, cancellationToken);
				}

				await MainMenuPage.Show();
			}
			catch (RestfulException exc)
			{
				if (exc.Fault != "ChangePasswordFault")
					throw;

				LogManager.Error(exc, "Password change required", true);

				Helpers.SafeBeginInvokeOnMainThread(async () =>
				{
					await AlertManager.DisplayAlert(LocalizationManager.t("Change Password"), LocalizationManager.t("Password change required"), LocalizationManager.t("OK"));
				
					await NavigationHelper.PushPageAsync(new ChangePasswordPage(() => PerformLogin(miriTroPage, server, cancellationToken)));
				}, "Failed to change password");
			}
		}

		/// <summary>
		/// Uses the active server's connection URL as the resource, so ActiveServer must be set.
		/// </summary>
		public Task SetDefaultOAuthInfo(string authority, CancellationToken cancellationToken = default)
		{
			return SetOAuthInfo(authority, "<oauth-client-id>", ActiveServer.ConnectionURL, cancellationToken);
		}

        /// <summary>
        /// Clears the authenticator's token cache before storing the new authority, client and
        /// resource on the active server.
        /// </summary>
        public async Task SetOAuthInfo(string authority, string clientID, string resource, CancellationToken cancellationToken = default)
        {
            var authenticator = DependencyService.Get<IOAuth>();
            authenticator.ClearTokenCache();

            await ServersManager.Instance.SetOAuthInfo(ActiveServer, new OAuthInfo
            {
                Authority = authority,
                ClientID = clientID,
                RedirectURI = "urn:ietf:wg:oauth:2.0:oob",
                ResourceURI = resource ?? ActiveServer.ConnectionURL
            }, cancellationToken);
        }

        /// <summary>
        /// The old password is checked against the locally stored ActiveServer.Password; the stored
        /// credentials change only after the server call returns without throwing.
        /// </summary>
        public async Task ChangePassword(string userName, string oldPassword, string newPassword, string retypePassword, CancellationToken cancellationToken = default)
        {
            if (ActiveServer.Password != oldPassword)
                throw new Exception(LocalizationManager.t("Old password doesn't match"));

            if (newPassword != retypePassword)
                throw new Exception(LocalizationManager.t("New passwords don't match"));

            await WebAuthServicesManager.Instance.ChangePassword(newPassword, cancellationToken);
            await ServersManager.Instance.SetCredentials(ActiveServer, userName, newPassword, cancellationToken);
        }

        /// <summary>
        /// Checks run in this order: Windows accounts, blank user name, mismatched new passwords;
        /// the new credentials are stored only after the server reset succeeds.
        /// </summary>
        public async Task ResetPassword(IServer server, string userName, string pin, string newPassword, string retypePassword, CancellationToken cancellationToken = default)
        {
            if (server.CredentialType == CredentialTypes.Windows)
                throw new Exception(LocalizationManager.t("Cannot reset Windows account password"));

            if (string.IsNullOrWhiteSpace(userName))
                throw new Exception(LocalizationManager.t("Must specify a user name"));

            if (newPassword != retypePassword)
                throw new Exception(LocalizationManager.t("New passwords don't match"));

            await WebAuthServicesManager.Instance.ResetPassword(server, userName, pin, newPassword, cancellationToken);

            await ServersManager.Instance.SetCredentials(server, userName, newPassword, cancellationToken);
        }

		/// <summary>
		/// Unlike ResetPassword, the user name is checked before the Windows account check.
		/// </summary>
		public async Task RequestPIN(IServer server, string userName, CancellationToken cancellationToken = default)
		{
            if (string.IsNullOrWhiteSpace(userName))
                throw new Exception(LocalizationManager.t("Must specify a user name"));

			if (server.CredentialType == CredentialTypes.Windows)
				throw new Exception(LocalizationManager.t("Cannot request PIN for Windows account"));

			await WebAuthServicesManager.Instance.RequestPIN(server, userName, cancellationToken);
		}

		/// <summary>
		/// Builds the same token as GenerateServerToken with an empty password.
		/// </summary>
		public string GenerateIdentityToken(string userName)
        {
            return GenerateServerToken(userName, "");
        }

		/// <summary>
		/// Does nothing when the request or its headers are null or no access token is held;
		/// otherwise sets a Bearer header that replaces any existing Authorization value.
		/// </summary>
		public void SetupAuthorization(HttpRequestMessage request)
		{
			if (request?.Headers == null)
				return;

			if (string.IsNullOrWhiteSpace(_accessToken))
				return;

			request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);
		}

        /// <summary>
        /// Uses the credentials stored on ActiveServer, so an active server is required.
        /// </summary>
        public string GenerateAuthTokenSilent()
        {
			return GenerateServerToken(ActiveServer.UserName, ActiveServer.Password);
		}

		/// <summary>
		/// Refreshes _accessToken through OAuth when the active server has OAuth info, so the JWT
		/// field of the returned token carries the new token.
		/// </summary>
		public async Task<string> GenerateAuthTokenInteractive(CancellationToken cancellationToken)
		{
            await EnsureOAuthAuthenticated(cancellationToken);

            return GenerateAuthTokenSilent();
		}

        public Task PerformLogout(CancellationToken cancellationToken = default)
        {
            return PerformLogout(null, cancellationToken);
        }

		/// <summary>
		/// The server logout has its own five-second timeout that does not depend on
		/// cancellationToken. After the active server is cleared, a new ServersPage becomes the
		/// root unless the root already is one; app link info always forces it. Example: root is
		/// ServersPage and appLinkServerInfo is null, so the page stays. The old root is disposed
		/// when it implements IDisposable.
		/// </summary>
		public async Task PerformLogout(AppLinkServerInfo appLinkServerInfo, CancellationToken cancellationToken = default)
		{
			if (HasSession)
			{
				using (var logoutTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(5)))
					await WebAuthServicesManager.Instance.Logout(logoutTokenSource.Token);
			}

            await ClearActiveServer(cancellationToken);

            var showServerPage = true;
            if (Application.Current.MainPage != null)
            {
                if (App.MainNavigationPage?.RootPage is ServersPage)
                    showServerPage = false;
            }

            if (showServerPage || appLinkServerInfo != null)
            {
                (App.MainNavigationPage?.RootPage as IDisposable)?.Dispose();
                Application.Current.MainPage = new MiriTroNavigationPage(new ServersPage(appLinkServerInfo));
            }

            var authenticator = DependencyService.Get<IOAuth>();
            authenticator.ClearTokenCache();
        }

        /// <summary>
        /// A Premise server restored without saved credentials is cleared again, leaving
        /// ActiveServer null.
        /// </summary>
        async Task LoadActiveServer(CancellationToken cancellationToken)
        {
            ActiveServer = ServersManager.Instance.GetLoggedOnServer();
            if (ShouldPromptForCredentials)
            {
                await ClearActiveServer(cancellationToken);
            }
        }

        /// <summary>
        /// ActiveServer is set to null last because the calls before it pass it to ServersManager
        /// to remove its OAuth info and logged-on mark.
        /// </summary>
        async Task ClearActiveServer(CancellationToken cancellationToken)
        {
            ClearSession();

            await ServersManager.Instance.SetOAuthInfo(ActiveServer, null, cancellationToken);

            await ServersManager.Instance.ClearLoggedOnServer(ActiveServer, cancellationToken);

            ActiveServer = null;
        }

        /// <summary>
        /// Does nothing when the server has no OAuth info, and then the previous _accessToken is
        /// kept. When a log level is configured, OAuth log upload starts before authenticating.
        /// </summary>
        async Task EnsureOAuthAuthenticated(CancellationToken cancellationToken)
        {
            if (ActiveServer != null && ActiveServer.OAuthInfo != null)
            {
                if (ActiveServer.OAuthInfo?.LogLevel != null)
                    WebLogServicesManager.Instance.UploadLogs(ActiveServer, LogTypes.OAuth);

                var authenticator = DependencyService.Get<IOAuth>();
                var authenticationResult = await authenticator.Authenticate(ActiveServer.OAuthInfo.Authority, ActiveServer.OAuthInfo.ResourceURI, ActiveServer.OAuthInfo.ClientID, ActiveServer.OAuthInfo.RedirectURI, ActiveServer.OAuthInfo.LogLevel, cancellationToken);
                _accessToken = authenticationResult.AccessToken;
            }
        }

        /// <summary>
        /// The empty LastSession makes DeserializeLastUsedSession return null, so the next
        /// InitSession creates a new session.
        /// </summary>
        void ClearSession()
		{
			LoginSession = null;
			_accessToken = null;
            SettingsManager.LastSession.Value = "";
		}

		/// <summary>
		/// After the fetched info is stored, ActiveServer.OAuthInfo is checked; a server that
		/// returned none leads to an exception here.
		/// </summary>
		async Task FetchOAuthInfo(CancellationToken cancellationToken)
		{
            var authenticator = DependencyService.Get<IOAuth>();
            authenticator.ClearTokenCache();

            var oauthInfo = await WebAuthServicesManager.Instance.GetOAuthInfo(cancellationToken);
            await ServersManager.Instance.SetOAuthInfo(ActiveServer, oauthInfo, cancellationToken);

            if (ActiveServer.OAuthInfo == null)
                throw new Exception(LocalizationManager.t("Server not configured for OAuth"));
        }

        /// <summary>
        /// Order matters: reachability is checked first, the update check runs only when not silent
        /// and checkForUpdates is true, OAuth info is removed before InitSession, and the UI cache
        /// is cleared only after a session exists.
        /// </summary>
        async Task LoginActiveServer(bool clearCache, bool silent, bool checkForUpdates, CancellationToken cancellationToken)
        {
            if (ActiveServer == null)
                return;

            if (!await NetworkManager.IsHostReachable(ActiveServer))
                throw new HostUnreachableException();

            if (!silent & checkForUpdates)
                await VersionManager.CheckForUpdate(false);

            if (clearCache)
				await ServersManager.Instance.SetOAuthInfo(ActiveServer, null, cancellationToken);

			await InitSession(silent, cancellationToken);

			if (clearCache)
				await ClearCacheManager.ClearCacheAsync(ClearCacheManager.CacheTypes.UI);

			//must be done after Register so server gives us the right language string for user's preferred language and also logger must be setup
			var language = await WebFormServicesManager.Instance.GetLanguage(default);
			await LocalizationManager.LoadLanguage(language, default);
		}

		/// <summary>
		/// A restored session skips the server login entirely, including any OAuth fetch in
		/// CreateActiveServerSession; only a newly created session is written back to LastSession
		/// as JSON.
		/// </summary>
		async Task InitSession(bool silent, CancellationToken cancellationToken)
		{
			LoginSession = DeserializeLastUsedSession();
			
			if (LoginSession == null)
			{
				LoginSession = await CreateActiveServerSession(silent, cancellationToken);
				SettingsManager.LastSession.Value = JsonConvert.SerializeObject(LoginSession);
			}
			

			// The session's log level, the logged-on mark, the default-enabled flag and form
			// badges are all set from the session, whether it was restored or created.
			LogManager.LogLevel = LoginSession.LogLevel;

			// The logged-on mark is cleared before it is set again for the same server.
			await ServersManager.Instance.ClearLoggedOnServer(ActiveServer, cancellationToken);
			await ServersManager.Instance.SetLoggedOnServer(ActiveServer, cancellationToken);

			Helpers.DefaultEnabledValue = ServerFeaturesManager.DEFAULT_ENABLED.Supports();

			FormBadgeManager.Init();
		}

		/// <summary>
		/// Returns null for an empty or whitespace setting; otherwise the stored JSON is
		/// deserialized without contacting the server.
		/// </summary>
		LoginSession DeserializeLastUsedSession()
		{
			if (string.IsNullOrWhiteSpace(SettingsManager.LastSession.Value))
				return null;
			
			return JsonConvert.DeserializeObject<LoginSession>(SettingsManager.LastSession.Value);

		}

		/// <summary>
		/// For PremiseOAuth servers, OAuth info is fetched when missing and authentication runs
		/// before Login, so _accessToken is set when the login token is built. The server is then
		/// marked as attempting login, and the FCM token is sent with the login.
		/// </summary>
		async Task<LoginSession> CreateActiveServerSession(bool silent, CancellationToken cancellationToken)
        {
            if (ActiveServer.ServerType == ServerTypes.PremiseOAuth)
            {
                if (ActiveServer.OAuthInfo == null)
                    await FetchOAuthInfo(cancellationToken);

                await EnsureOAuthAuthenticated(cancellationToken);
            }

            await ServersManager.Instance.SetAttemptingLoginServer(ActiveServer, cancellationToken);

			var deviceToken = await PushNotificationManager.Instance.GetFCMToken();
			return await WebAuthServicesManager.Instance.Login(DateTimeOffset.Now, silent, deviceToken, cancellationToken);
        }

        /// <summary>
        /// Shows the session's login user name, or the server's stored user name when that is
        /// blank.
        /// </summary>
        void ShowConnectedToast()
        {
            AlertManager.DisplayToastNotification(string.Format(LocalizationManager.t("Connected to '{0}' as '{1}'"), ActiveServer.DisplayServerName, 
                string.IsNullOrWhiteSpace(LoginSession.LoginUserName) ? ActiveServer.UserName : LoginSession.LoginUserName), 2000);
        }

        /// <summary>
        /// Prompts only when ShouldPromptForCredentials holds; page progress is paused while the
        /// popup is open.
        /// </summary>
        async Task TryPromptForCredentials(IMiriTroPage miriTroPage, CancellationToken cancellationToken)
		{
			if (!ShouldPromptForCredentials)
				return;

			using (miriTroPage.PauseProgress())
			{
				await PromptForCredentials(cancellationToken);
			}
		}

		/// <summary>
		/// The popup is built on the main thread, and the calling thread waits on
		/// promptCredentialsTask, which is completed by the popup's close callback. Example:
		/// tapping Cancel closes the popup, the callback sets the result, retVal is still false,
		/// and AbortLoginException is thrown.
		/// </summary>
		async Task PromptForCredentials(CancellationToken cancellationToken)
		{
			var promptCredentialsTask = new TaskCompletionSource<object>();
			bool retVal = false;
			Helpers.SafeBeginInvokeOnMainThread(async () =>
			{
				var userNameEntry = new MiriTroEntry(null, true) { Placeholder = LocalizationManager.t("Username"), Margin = new Thickness(20, 0), HeightRequest = 40 };
				var passwordEntry = new MiriTroEntry(null, true) { Placeholder = LocalizationManager.t("Password"), IsPassword = true, Margin = new Thickness(20, 0), HeightRequest = 40 };

				var cancelButton = new MiriTroButton(null) { Text = LocalizationManager.t("Cancel"), HeightRequest = 40, HorizontalOptions = LayoutOptions.FillAndExpand };
				var loginButton = new MiriTroButton(null) { Text = LocalizationManager.t("Login"), HeightRequest = 40, HorizontalOptions = LayoutOptions.FillAndExpand };

				cancelButton.Clicked += async (s, e) => await PopupManager.ClosePopupAsync();

				Func<Task> loginAction = async () =>
				{
					// Marks that the login path was taken; it is read only after the popup has
					// closed.
					retVal = true;

					await ServersManager.Instance.SetCredentials(ActiveServer, userNameEntry.Text, passwordEntry.Text, cancellationToken);

					await PopupManager.ClosePopupAsync();
				};

				passwordEntry.Completed += async (s, e) => await loginAction();
				loginButton.Clicked += async (s, e) => await loginAction();

				var popup = new Grid
				{
					Margin = new Thickness(20),
					VerticalOptions = LayoutOptions.Start,
					Children =
					{
						new MiriTroRoundedBox
						{
							BackgroundColor = ThemeManager.Current.FormBackgroundColor,
							CornerRadius = 5
						},
						new StackLayout
						{
							Orientation = StackOrientation.Vertical,
							Spacing = 10,
							Children =
							{
								new Label
								{
									Text = LocalizationManager.t("Credentials"),
									FontAttributes = FontAttributes.Bold,
									FontSize = 16,
									VerticalTextAlignment = TextAlignment.Center,
									HorizontalTextAlignment = TextAlignment.Center,
									Margin = new Thickness(20,20,20,0)
								},
								userNameEntry,
								passwordEntry,
								new StackLayout
								{
									Margin = new Thickness(20,0,20,20),
									Orientation = StackOrientation.Horizontal,
									Children =
									{
										cancelButton,
										loginButton
									}
								}
				 			}
						}
					}
				};
			
				var scrollView = new ScrollView { Content = popup };

				// The close callback completes the wait for both Cancel and Login, because each
				// one closes the popup.
				await PopupManager.ShowPopupAsync(scrollView, () => promptCredentialsTask.SetResult(null), false);

				userNameEntry.SetFocus();
			}, null);

			await promptCredentialsTask.Task;

			if (!retVal)
				throw new AbortLoginException();
		}

		/// <summary>
		/// Session fields are added only when a LoginSession exists. TokenDate is shifted by the
		/// server time offset: local now 10:00 with an offset of +5 minutes gives 10:05. SessionID
		/// is added only when not blank.
		/// </summary>
		string GenerateServerToken(string userName, string password)
        {
			JObject token = new JObject();

			IDevice device = DependencyService.Get<IDevice>();
			IVersionInfoService versionInfoService = DependencyService.Get<IVersionInfoService>();
			
			if (LoginSession != null)
            {
				token["TokenDate"] = DateTimeOffset.Now + LoginSession.ServerTimeOffset;
				token["UserSessionID"] = LoginSession.UserSessionID;
				if (!String.IsNullOrWhiteSpace(LoginSession.SessionID))
					token["SessionID"] = LoginSession.SessionID;
            }
			
			token["UserName"] = userName;
			token["Password"] = password;
			token["JWT"] = _accessToken;
			
			// Any platform other than Android or iOS is sent as NA.
			if (Device.RuntimePlatform == "Android")
			{
				token["DeviceType"] = (int)DeviceTypes.Android;
			}
			else if (Device.RuntimePlatform == "iOS")
			{
				token["DeviceType"] = (int)DeviceTypes.iOS;
			}
			else
			{
				token["DeviceType"] = (int)DeviceTypes.NA;
			}

			token["DeviceVersion"] = versionInfoService.Version;
			token["DeviceID"] = versionInfoService.DeviceId;
			// A null device gives ", , , " because null operands concatenate as empty strings.
			token["DeviceInfo"] = device?.Manufacturer + ", " + device?.Name + ", " + device?.HardwareVersion + ", " + device?.FirmwareVersion;
			token["DeviceLanguage"] = CultureInfo.CurrentCulture.Name;
			// Sends the device's local UTC offset along with the culture name above.
			token["UTCOffset"] = DateTimeOffset.Now.Offset;
			// Null when there is no form manager or no current form.
			token["FormName"] = FormManager.Instance?.CurrentForm?.Name;

			// The finished JSON object is returned only in the form produced by its Encrypt
			// extension.
			return token.Encrypt();
		}
	}
}

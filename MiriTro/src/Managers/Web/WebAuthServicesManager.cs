/*
 * Sends the authentication calls (login, logout, password change and reset, PIN request and OAuth
 * info) through the request builder inherited from WebServicesManager. Each method names an
 * Auth/v1 endpoint, picks how the request is authenticated, adds parameters and awaits
 * ExecuteAsync with the caller's token. A single instance is created lazily and shared through
 * Instance.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using MiriTro.Managers.Caching;
using MiriTro.ServerModels;
using Xamarin.Forms;

namespace MiriTro.Managers.Web
{
    public class WebAuthServicesManager : WebServicesManager
    {
        /// <summary>
        /// Passed to CancelAfter on the login and logout requests respectively.
        /// </summary>
        private static readonly TimeSpan LOGIN_TIMEOUT = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan LOGOUT_TIMEOUT = TimeSpan.FromSeconds(5);

        private static WebAuthServicesManager _instance = null;
        public static WebAuthServicesManager Instance
        {
            get { return _instance ?? (_instance = new WebAuthServicesManager()); }
        }
        /// <summary>
        /// The constructor is protected, so outside code reaches the class through Instance or a
        /// subclass.
        /// </summary>
        protected WebAuthServicesManager() : base()
        { }

        public async Task<LoginSession> Login(DateTimeOffset clientTime, bool silent, string fcmToken, CancellationToken cancellationToken = default(CancellationToken))
        {
            // silent selects how the auth token is obtained, ClientTime is sent as UTC whatever
            // its offset, and the reply is read as a LoginSession.
            LoginSession retVal = await PostAPI("Auth/v1/Login")
                .WithAuthToken(silent)
                .CancelAfter(LOGIN_TIMEOUT)
                .WithParameter("ClientTime", clientTime.UtcDateTime)
                .WithParameter("PushNotificationDestination", fcmToken)
                .WithResult<LoginSession>()
                .ExecuteAsync(cancellationToken);
            // When the session asks for it, the UI cache is cleared before the session is
            // returned.
            if (retVal.ClearCache)
                await ClearCacheManager.ClearCacheAsync(ClearCacheManager.CacheTypes.UI);
            return retVal;
        }

        public async Task Logout(CancellationToken cancellationToken = default(CancellationToken))
        {
            // Any failure, including cancellation after LOGOUT_TIMEOUT, is logged and swallowed,
            // so Logout does not throw.
            try
            {
                await (PostAPI("Auth/v1/Logout")
                .WithSilentAuthToken()
                .CancelAfter(LOGOUT_TIMEOUT))
                .ExecuteAsync(cancellationToken);
            }
            catch (Exception e)
            {
                LogManager.Error(e, "Failed to logout", false);
            }
        }

        public Task ChangePassword(string newPassword, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The new password goes through the Encrypt extension before it is sent, under an
            // interactive auth token.
            return PostAPI("Auth/v1/ChangePassword")
                .WithInteractiveAuthToken()
                .WithParameter("EncryptedPassword", newPassword.Encrypt())
                .ExecuteAsync(cancellationToken);
        }

        public Task ResetPassword(Interfaces.IServer server, string userName, string pin, string newPassword, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Rather than a session token, a reset authenticates by user name against the given
            // server, and both the PIN and the new password are encrypted.
            return PostAPI("Auth/v1/ResetPassword")
                .WithIdentityToken(userName)
                .WithServer(server)
                .WithParameter("EncryptedPin", pin.Encrypt())
                .WithParameter("EncryptedPassword", newPassword.Encrypt())
                .ExecuteAsync(cancellationToken);
        }

        public Task RequestPIN(Interfaces.IServer server, string userName, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Uses the same identity-token and server setup as ResetPassword, but sends no
            // parameters.
            return PostAPI("Auth/v1/RequestPIN")
                .WithIdentityToken(userName)
                .WithServer(server)
                .ExecuteAsync(cancellationToken);
        }

        public Task<OAuthInfo> GetOAuthInfo(CancellationToken cancellationToken = default(CancellationToken))
        {
            return PostAPI("Auth/v1/GetOAuthInfo")
                .WithSilentAuthToken()
                .WithResult<OAuthInfo>()
                .ExecuteAsync(cancellationToken);
        }
    }
}

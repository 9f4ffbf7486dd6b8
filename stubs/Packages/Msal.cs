// Stand-in for Microsoft.Identity.Client (MSAL), with the members the app calls: the served package
// refuses an http authority and one without a path, and its .NET build has no embedded web view.
// Accounts and their tokens are kept in a file in the app's data folder (MSAL keeps its cache on
// Android too), the silent call gives an account's cached token while it lasts, and the interactive
// call opens the sign-in page through the parent activity (the Android half starts it, and its
// AuthenticationContinuationHelper brings back what the user typed there), then sends that user
// name and password to the ADFS token endpoint of the authority.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Abstractions;

namespace Microsoft.Identity.Client
{
    public enum Prompt
    {
        ForceLogin
    }

    public interface IAccount
    {
        string Username { get; }
    }

    public class MsalException : Exception
    {
        public MsalException(string errorCode, string errorMessage) : base(errorMessage) => ErrorCode = errorCode;

        public string ErrorCode { get; }
    }

    public class MsalUiRequiredException : MsalException
    {
        public MsalUiRequiredException(string errorCode, string errorMessage) : base(errorCode, errorMessage)
        {
        }
    }

    public class AuthenticationResult
    {
        internal AuthenticationResult(string accessToken, IAccount account)
        {
            AccessToken = accessToken;
            Account = account;
        }

        public string AccessToken { get; }

        public IAccount Account { get; }
    }

    public interface IPublicClientApplication
    {
        Task<IEnumerable<IAccount>> GetAccountsAsync();

        Task RemoveAsync(IAccount account);

        AcquireTokenSilentParameterBuilder AcquireTokenSilent(IEnumerable<string> scopes, IAccount account);

        AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes);
    }

    public sealed class PublicClientApplicationBuilder
    {
        private readonly PublicClientApplication _application = new PublicClientApplication();

        public static PublicClientApplicationBuilder Create(string clientId)
        {
            var builder = new PublicClientApplicationBuilder();
            builder._application.ClientId = clientId;
            return builder;
        }

        public PublicClientApplicationBuilder WithAuthority(string authorityUri, bool validateAuthority)
        {
            // The validateAuthority flag is ignored here, unlike MSAL, which uses it to switch
            // authority validation on or off. The URI is cut back to scheme, host and path, so a
            // query or fragment is dropped.
            _application.Authority = new Uri(authorityUri).GetLeftPart(UriPartial.Path).TrimEnd('/');
            return this;
        }

        public PublicClientApplicationBuilder WithRedirectUri(string redirectUri)
        {
            _application.RedirectUri = redirectUri;
            return this;
        }

        public PublicClientApplicationBuilder WithLogging(IIdentityLogger identityLogger, bool enablePiiLogging = false)
        {
            // enablePiiLogging is ignored, unlike MSAL, where it decides whether personal data may
            // appear in log messages; this stub logs only a refused sign-in, at Warning level.
            _application.Logger = identityLogger;
            return this;
        }

        public PublicClientApplicationBuilder WithParentActivityOrWindow(Func<object> parentActivityOrWindowFunc)
        {
            _application.Parent = parentActivityOrWindowFunc;
            return this;
        }

        /// <summary>
        /// Every call returns the one application this builder filled in, so a later With call
        /// changes an application already handed out; MSAL's Build makes a new application each
        /// time.
        /// </summary>
        public IPublicClientApplication Build() => _application;
    }

    public sealed class AcquireTokenSilentParameterBuilder
    {
        private readonly Func<CancellationToken, Task<AuthenticationResult>> _execute;

        internal AcquireTokenSilentParameterBuilder(Func<CancellationToken, Task<AuthenticationResult>> execute) => _execute = execute;

        public Task<AuthenticationResult> ExecuteAsync(CancellationToken cancellationToken) => _execute(cancellationToken);
    }

    public sealed class AcquireTokenInteractiveParameterBuilder
    {
        private readonly PublicClientApplication _application;
        private readonly string[] _scopes;
        private bool _embeddedWebView;

        internal AcquireTokenInteractiveParameterBuilder(PublicClientApplication application, string[] scopes)
        {
            _application = application;
            _scopes = scopes;
        }

        public AcquireTokenInteractiveParameterBuilder WithUseEmbeddedWebView(bool useEmbeddedWebView)
        {
            _embeddedWebView = useEmbeddedWebView;
            return this;
        }

        /// <summary>The sign-in page always asks for the credentials, so a forced login is what it does anyway.</summary>
        public AcquireTokenInteractiveParameterBuilder WithPrompt(Prompt prompt) => this;

        public Task<AuthenticationResult> ExecuteAsync(CancellationToken cancellationToken) =>
            _embeddedWebView ? _application.SignInAsync(_scopes, cancellationToken) : throw new MsalException("webview_unavailable", "Only the embedded web view signs in here");
    }

    internal sealed class PublicClientApplication : IPublicClientApplication
    {
        private static readonly HttpClient _http = new HttpClient();
        private static readonly Stubs.KeyValueFile _cache = new Stubs.KeyValueFile(".msalcache.json");

        internal string ClientId { get; set; }
        internal string Authority { get; set; }
        internal string RedirectUri { get; set; }
        internal IIdentityLogger Logger { get; set; }
        internal Func<object> Parent { get; set; }

        private sealed record Account(string Username) : IAccount;

        /// <summary>A cached sign-in: the account of a client at an authority, and its token for the scopes.</summary>
        private sealed record CacheEntry(string ClientId, string Authority, string Username, string Scope, string AccessToken, DateTimeOffset ExpiresOn);

        private static List<CacheEntry> Entries
        {
            get => JsonSerializer.Deserialize<List<CacheEntry>>(_cache.Get("tokens") ?? "[]");
            set => _cache.Set("tokens", JsonSerializer.Serialize(value));
        }

        private bool Mine(CacheEntry entry) => entry.ClientId == ClientId && entry.Authority == Authority;

        private bool Mine(CacheEntry entry, string username) => Mine(entry) && entry.Username == username;

        public Task<IEnumerable<IAccount>> GetAccountsAsync() =>
            Task.FromResult<IEnumerable<IAccount>>(Entries.Where(Mine).Select(e => e.Username).Distinct().Select(u => new Account(u)).ToList());

        public Task RemoveAsync(IAccount account)
        {
            lock (_cache)
                Entries = Entries.Where(e => !Mine(e, account.Username)).ToList();
            return Task.CompletedTask;
        }

        public AcquireTokenSilentParameterBuilder AcquireTokenSilent(IEnumerable<string> scopes, IAccount account)
        {
            var scope = string.Join(" ", scopes);
            // The token is ignored, unlike MSAL, which honours cancellation, matches cached scopes
            // in any order and renews an expired token with its refresh token before asking for
            // UI. Here a hit needs an unexpired entry whose joined scope string is identical:
            // ["a","b"] gives "a b", and ["b","a"] gives "b a", which misses.
            return new AcquireTokenSilentParameterBuilder(_ =>
            {
                var entry = Entries.FirstOrDefault(e => Mine(e, account.Username) && e.Scope == scope && e.ExpiresOn > DateTimeOffset.UtcNow)
                    ?? throw new MsalUiRequiredException("invalid_grant", "No token of the account is cached for these scopes; the user has to sign in");
                return Task.FromResult(new AuthenticationResult(entry.AccessToken, new Account(entry.Username)));
            });
        }

        public AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes) =>
            new AcquireTokenInteractiveParameterBuilder(this, scopes.ToArray());

        /// <summary>Shows the sign-in page, then trades the user name and password typed there for a token at the authority.</summary>
        internal async Task<AuthenticationResult> SignInAsync(string[] scopes, CancellationToken cancellationToken)
        {
            var scope = string.Join(" ", scopes);
            var page = $"{Authority}/adfs/oauth2/authorize?client_id={Uri.EscapeDataString(ClientId)}&redirect_uri={Uri.EscapeDataString(RedirectUri ?? "")}&scope={Uri.EscapeDataString(scope)}&response_type=code&prompt=login";
            var credentials = await EmbeddedWebView.ShowAsync(Parent?.Invoke(), page, cancellationToken)
                ?? throw new MsalException("authentication_canceled", "User canceled authentication");

            using var response = await _http.PostAsync(Authority + "/adfs/oauth2/token", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "password",
                ["client_id"] = ClientId,
                ["scope"] = scope,
                ["username"] = credentials.UserName,
                ["password"] = credentials.Password
            }), cancellationToken);
            using var answer = JsonDocument.Parse(await response.Content.ReadAsStringAsync(cancellationToken));
            var json = answer.RootElement;
            if (!response.IsSuccessStatusCode)
            {
                var message = json.TryGetProperty("error_description", out var description) ? description.GetString() : response.ReasonPhrase;
                if (Logger?.IsEnabled(EventLogLevel.Warning) == true)
                    Logger.Log(new LogEntry { EventLogLevel = EventLogLevel.Warning, Message = "Sign-in refused: " + message });
                throw new MsalException(json.TryGetProperty("error", out var error) ? error.GetString() : "unknown_error", message);
            }

            var entry = new CacheEntry(ClientId, Authority, credentials.UserName, scope, json.GetProperty("access_token").GetString(),
                DateTimeOffset.UtcNow.AddSeconds(json.GetProperty("expires_in").GetInt32()));
            lock (_cache)
                Entries = Entries.Where(e => !(Mine(e, entry.Username) && e.Scope == scope)).Append(entry).ToList();
            return new AuthenticationResult(entry.AccessToken, new Account(entry.Username));
        }
    }

    /// <summary>
    /// The embedded web view: the Android half opens the sign-in page on the parent activity (Open)
    /// and hands back what the user typed there, or null for a cancelled page (Complete).
    /// </summary>
    internal static class EmbeddedWebView
    {
        internal const int RequestCode = 1001;

        internal static Action<object, string, int> Open;

        private static TaskCompletionSource<(string UserName, string Password)?> _waiting;

        internal static async Task<(string UserName, string Password)?> ShowAsync(object parent, string page, CancellationToken cancellationToken)
        {
            if (parent == null || Open == null)
                throw new MsalException("activity_required", "The sign-in page needs a parent activity");
            var waiting = _waiting = new TaskCompletionSource<(string, string)?>(TaskCreationOptions.RunContinuationsAsynchronously);
            using var registration = cancellationToken.Register(() => waiting.TrySetCanceled(cancellationToken));
            Open(parent, page, RequestCode);
            return await waiting.Task;
        }

        internal static void Complete(int requestCode, (string UserName, string Password)? credentials)
        {
            if (requestCode == RequestCode)
                Interlocked.Exchange(ref _waiting, null)?.TrySetResult(credentials);
        }
    }
}

// Replacement server: the transport as the client speaks it (JSON bodies carrying an encrypted
// AuthToken, faults as HTTP 500 with Fault/Message/Detail), sessions kept in the database, the
// Auth calls, and the sign-in endpoint of its OAuth authority with the access tokens it hands out.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.Server
{
    public class Fault : Exception
    {
        public Fault(string fault, string message, JObject detail = null) : base(message)
        {
            Name = fault;
            Detail = detail;
        }

        public string Name { get; }
        public JObject Detail { get; }
    }

    /// <summary>One call: its body, the decrypted token and the user: the one its access token was handed out to, or the session's.</summary>
    public class Call
    {
        public JObject Body { get; init; }
        public JObject Token { get; init; }
        public string UserName { get; set; }
        public HttpContext Http { get; init; }
        /// <summary>The language of the session's user.</summary>
        public JToken Language { get; set; }
        /// <summary>The culture the client takes from that language: numbers go out and come in written in it.</summary>
        public CultureInfo Culture => Language == null ? CultureInfo.InvariantCulture : CultureInfo.GetCultureInfo(Language.Value<string>("Code") ?? "en");

        public string String(string name) => Body.Value<string>(name);
    }

    public partial class LanveRix
    {
        private readonly Store _store;
        private readonly AppData _app;
        private readonly string _dataFolder;

        /// <summary>The access tokens handed out since the server started, with their user and expiry.</summary>
        private readonly ConcurrentDictionary<string, (string UserName, DateTime Expires)> _accessTokens = new();

        public LanveRix(Store store, AppData app, string dataFolder)
        {
            _store = store;
            _app = app;
            _dataFolder = dataFolder;
        }

        public async Task HandleAsync(HttpContext http)
        {
            try
            {
                var path = http.Request.Path.Value ?? "";
                if (http.Request.Method == "GET")
                {
                    await GetAsync(http, path);
                    return;
                }
                if (path == "/adfs/oauth2/token")
                {
                    await IssueAccessTokenAsync(http);
                    return;
                }
                var call = await ReadCallAsync(http);
                var accessToken = http.Request.Headers.Authorization.ToString() is var authorization && authorization.StartsWith("Bearer ")
                    ? authorization.Substring("Bearer ".Length) : call.Token?.Value<string>("JWT");
                if (!string.IsNullOrEmpty(accessToken))
                {
                    // A token that this server does not hold (or no longer: they go when it restarts) asks for a new sign-in.
                    if (!_accessTokens.TryGetValue(accessToken, out var holder) || holder.Expires < DateTime.UtcNow)
                    {
                        http.Response.StatusCode = 401;
                        http.Response.Headers.WWWAuthenticate = "Bearer authorization_uri=" + Authority(http);
                        return;
                    }
                    call.UserName = holder.UserName;
                }
                Console.WriteLine($"{call.Token?.Value<string>("UserName")} {path}");
                object result = path switch
                {
                    "/api/App/Auth/v1/Login" => Login(call),
                    "/api/App/Auth/v1/Logout" => Logout(call),
                    "/api/App/Auth/v1/ChangePassword" => ChangePassword(call),
                    "/api/App/Auth/v1/RequestPIN" => RequestPIN(call),
                    "/api/App/Auth/v1/ResetPassword" => ResetPassword(call),
                    "/api/App/Auth/v1/GetOAuthInfo" => GetOAuthInfo(call),
                    "/api/App/Logs/v1/UploadLogs" => UploadLogs(call),
                    "/DownloadData.ashx" => DownloadData(InSession(call)),
                    _ when path.StartsWith("/api/App/Forms/v1/") => Forms(path.Substring("/api/App/Forms/v1/".Length), InSession(call)),
                    _ => throw new Fault("UnsupportedFault", $"Unknown call {path}")
                };
                await WriteAsync(http, result);
            }
            catch (Fault fault)
            {
                http.Response.StatusCode = 500;
                await WriteJsonAsync(http, new JObject { ["Fault"] = fault.Name, ["Message"] = fault.Message, ["Detail"] = fault.Detail });
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                http.Response.StatusCode = 500;
                await WriteJsonAsync(http, new JObject { ["Fault"] = "GenericFault", ["Message"] = ex.Message, ["Detail"] = new JObject { ["Title"] = "Server Error", ["Message"] = ex.Message } });
            }
        }

        /// <summary>A file answer: its bytes, with the name it is to be saved under.</summary>
        private record FileResult(byte[] Data, string FileName);

        /// <summary>A handler answer streamed as the client reads it: progress lines, then RESULT: and the session.</summary>
        private record StreamedResult(JToken Session);

        private static async Task WriteAsync(HttpContext http, object result)
        {
            switch (result)
            {
                case FileResult file:
                    http.Response.ContentType = "application/octet-stream";
                    if (file.FileName != null)
                        http.Response.Headers.ContentDisposition = $"attachment; filename=\"{file.FileName}\"";
                    http.Response.ContentLength = file.Data.Length;
                    await http.Response.Body.WriteAsync(file.Data);
                    break;
                case byte[] bytes:
                    http.Response.ContentType = "application/octet-stream";
                    await http.Response.Body.WriteAsync(bytes);
                    break;
                case StreamedResult streamed:
                    http.Response.ContentType = "application/json; charset=utf-8";
                    await http.Response.WriteAsync(string.Concat(Progress(streamed.Session["ResultAction"]).Select(p => p + "\n")) + "RESULT:\n" + streamed.Session.ToString(Formatting.None));
                    break;
                default:
                    await WriteJsonAsync(http, result == null ? JValue.CreateNull() : JToken.FromObject(result));
                    break;
            }
        }

        /// <summary>The progress steps that an answer of the handler reports, a line each.</summary>
        private static IEnumerable<string> Progress(JToken action) => action?.Value<string>("HandlerActionType") switch
        {
            "HandlerActionReportProgress" => new[] { $"Progress {action["Value"]}" },
            "HandlerActionCollection" => action["Actions"].SelectMany(Progress),
            _ => Enumerable.Empty<string>()
        };

        private static Task WriteJsonAsync(HttpContext http, JToken json)
        {
            http.Response.ContentType = "application/json; charset=utf-8";
            return http.Response.WriteAsync(json.ToString(Formatting.None));
        }

        private static async Task<Call> ReadCallAsync(HttpContext http)
        {
            var text = await new StreamReader(http.Request.Body, Encoding.UTF8).ReadToEndAsync();
            var body = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
            JObject token = null;
            if (body.Value<string>("AuthToken") is string authToken)
            {
                try
                {
                    token = JObject.Parse(Crypto.DecryptText(authToken));
                }
                catch (Exception ex) when (ex is CryptographicException or FormatException or JsonException)
                {
                    throw new Fault("UnauthorizedFault", "The AuthToken can't be read");
                }
            }
            return new Call { Body = body, Token = token, Http = http };
        }

        /// <summary>A call made in a session: its SessionID must name a live session of the token's user.</summary>
        private Call InSession(Call call)
        {
            var sessionID = call.Token?.Value<string>("SessionID");
            var userName = call.UserName ?? call.Token?.Value<string>("UserName");
            var session = sessionID == null ? null : _store.Row("SELECT s.UserName, u.LanguageName FROM Sessions s JOIN Users u ON u.UserName = s.UserName WHERE s.SessionID = @id AND s.UserName = @user AND s.Ended = 0",
                Store.Args(("id", sessionID), ("user", userName)));
            if (session == null)
                throw new Fault("InvalidSessionFault", "Session expired");
            _store.Execute("UPDATE Sessions SET LastSeen = @now WHERE SessionID = @id", Store.Args(("now", Now()), ("id", sessionID)));
            call.UserName = (string)session["UserName"];
            call.Language = _app.Languages.FirstOrDefault(l => string.Equals(l.Value<string>("Name"), (string)session["LanguageName"], StringComparison.OrdinalIgnoreCase)) ?? _app.Languages.First();
            return call;
        }

        /// <summary>A number the client wrote in the user's culture ("2500,75" in German) as a number; other values as they came.</summary>
        private static object ClientValue(object value, CultureInfo culture) =>
            value is string text && text.Contains(culture.NumberFormat.NumberDecimalSeparator)
                && double.TryParse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, culture, out var number) ? number : value;

        private static string Now() => DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);

        private static JObject LoginFailed() =>
            throw new Fault("GenericFault", "Invalid user name or password", new JObject { ["Title"] = "Login failed", ["Message"] = "Invalid user name or password" });

        public static string HashPassword(string password)
        {
            var salt = RandomNumberGenerator.GetBytes(16);
            var hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, 100000, HashAlgorithmName.SHA256, 32);
            return $"pbkdf2-sha256$100000${Convert.ToBase64String(salt)}${Convert.ToBase64String(hash)}";
        }

        private static bool CheckPassword(string password, string stored)
        {
            var parts = stored.Split('$');
            var hash = Rfc2898DeriveBytes.Pbkdf2(password ?? "", Convert.FromBase64String(parts[2]), int.Parse(parts[1]), HashAlgorithmName.SHA256, 32);
            return CryptographicOperations.FixedTimeEquals(hash, Convert.FromBase64String(parts[3]));
        }

        private Dictionary<string, object> UserRow(string userName) => _store.Row("SELECT * FROM Users WHERE UserName = @user", Store.Args(("user", userName)));

        private Dictionary<string, object> CheckUser(JObject token)
        {
            var user = UserRow(token?.Value<string>("UserName"));
            if (user == null || Convert.ToInt32(user["Disabled"]) != 0 || !CheckPassword(token.Value<string>("Password"), (string)user["PasswordHash"]))
                LoginFailed();
            return user;
        }

        private JObject Login(Call call)
        {
            // A user signed in at the authority has no password here to change.
            var user = call.UserName != null ? UserRow(call.UserName) : CheckUser(call.Token);
            if (call.UserName == null && Convert.ToInt32(user["MustChangePassword"]) != 0)
                throw new Fault("ChangePasswordFault", "Password change required");
            var sessionID = Guid.NewGuid().ToString();
            var userSessionID = Convert.ToInt32(_store.Scalar("SELECT COALESCE(MAX(UserSessionID), 0) + 1 FROM Sessions"));
            _store.Execute("INSERT INTO Sessions (SessionID, UserSessionID, UserName, DeviceID, PushNotificationDestination, Created, LastSeen) VALUES (@id, @usid, @user, @device, @push, @now, @now)",
                Store.Args(("id", sessionID), ("usid", userSessionID), ("user", user["UserName"]), ("device", call.Token.Value<string>("DeviceID")),
                    ("push", call.String("PushNotificationDestination")), ("now", Now())));
            var clientTime = call.Body["ClientTime"]?.ToObject<DateTime>() ?? DateTime.UtcNow;
            var server = _app.Server;
            return new JObject
            {
                ["SessionID"] = sessionID,
                ["UserSessionID"] = userSessionID,
                ["ServerID"] = server["ServerID"],
                ["Version"] = server["Version"],
                ["DBVersion"] = server["DBVersion"],
                ["ServerTimeOffset"] = (DateTime.UtcNow - clientTime.ToUniversalTime()).ToString("c"),
                ["LogLevel"] = server["LogLevel"],
                ["LoginUserName"] = user["UserName"].ToString(),
                ["SupportedFeatures"] = server["SupportedFeatures"],
                ["ClearCache"] = false,
                ["ServerDescription"] = server["ServerDescription"],
                ["DatabaseName"] = server["DatabaseName"],
                ["EmployeeID"] = Convert.ToInt32(user["EmployeeID"]),
                ["UserID"] = Convert.ToInt32(user["ID"]),
                ["LanguageID"] = _app.Languages.Select((l, i) => (l, i)).FirstOrDefault(p => string.Equals(p.l.Value<string>("Name"), user["LanguageName"].ToString(), StringComparison.OrdinalIgnoreCase)).i + 1,
                ["LanguageName"] = user["LanguageName"].ToString(),
                ["TimezoneID"] = Convert.ToInt32(user["TimezoneID"]),
                ["SchedulingServiceCenterID"] = Convert.ToInt32(user["SchedulingServiceCenterID"]),
                ["RentalServiceCenterID"] = Convert.ToInt32(user["RentalServiceCenterID"]),
                ["ServiceShopID"] = Convert.ToInt32(user["ServiceShopID"])
            };
        }

        private object Logout(Call call)
        {
            _store.Execute("UPDATE Sessions SET Ended = 1 WHERE SessionID = @id", Store.Args(("id", call.Token?.Value<string>("SessionID"))));
            return null;
        }

        /// <summary>A user who must change the password may do so before a session is granted; others in a session.</summary>
        private object ChangePassword(Call call)
        {
            var user = CheckUser(call.Token);
            if (Convert.ToInt32(user["MustChangePassword"]) == 0)
                InSession(call);
            var password = Crypto.DecryptText(call.String("EncryptedPassword"));
            if (password.Length < (_app.Server.Value<int?>("MinPasswordLength") ?? 4))
                throw new Fault("GenericFault", "The password is too short", new JObject { ["Title"] = "Change password", ["Message"] = $"A password needs at least {_app.Server.Value<int?>("MinPasswordLength") ?? 4} characters" });
            _store.Execute("UPDATE Users SET PasswordHash = @hash, MustChangePassword = 0 WHERE UserName = @user", Store.Args(("hash", HashPassword(password)), ("user", user["UserName"])));
            return null;
        }

        /// <summary>Makes a PIN for a forgotten password; the console stands in for the mail the server would send.</summary>
        private object RequestPIN(Call call)
        {
            var userName = call.Token?.Value<string>("UserName");
            var user = _store.Row("SELECT UserName, Email FROM Users WHERE UserName = @user AND Disabled = 0", Store.Args(("user", userName)));
            if (user == null)
                throw new Fault("GenericFault", "Unknown user", new JObject { ["Title"] = "Forgot password", ["Message"] = "Unknown user" });
            var pin = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6", CultureInfo.InvariantCulture);
            _store.Execute("INSERT OR REPLACE INTO Pins (UserName, Pin, Expires) VALUES (@user, @pin, @expires)",
                Store.Args(("user", user["UserName"]), ("pin", pin), ("expires", DateTime.UtcNow.AddMinutes(15).ToString("o", CultureInfo.InvariantCulture))));
            Console.WriteLine($"mail to {user["Email"]}: your PIN is {pin} (link: zalrebex://app/pin?pin={pin})");
            return null;
        }

        private object ResetPassword(Call call)
        {
            var userName = call.Token?.Value<string>("UserName");
            var pin = Crypto.DecryptText(call.String("EncryptedPin"));
            var stored = _store.Row("SELECT Pin, Expires FROM Pins WHERE UserName = @user", Store.Args(("user", userName)));
            if (stored == null || (string)stored["Pin"] != pin.Trim() || DateTime.Parse((string)stored["Expires"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind) < DateTime.UtcNow)
                throw new Fault("GenericFault", "Invalid PIN", new JObject { ["Title"] = "Reset password", ["Message"] = "The PIN is wrong or has expired" });
            _store.Execute("UPDATE Users SET PasswordHash = @hash WHERE UserName = @user", Store.Args(("hash", HashPassword(Crypto.DecryptText(call.String("EncryptedPassword")))), ("user", userName)));
            _store.Execute("DELETE FROM Pins WHERE UserName = @user", Store.Args(("user", userName)));
            return null;
        }

        /// <summary>How long an access token lasts.</summary>
        private static readonly TimeSpan AccessTokenLifetime = TimeSpan.FromHours(1);

        /// <summary>The URL the client called this server by.</summary>
        private static string ServerUrl(HttpContext http) => $"{http.Request.Scheme}://{http.Request.Host}{http.Request.PathBase}";

        /// <summary>The authority where "On Premise OAuth" servers sign their users in: this server's own, under /adfs.</summary>
        private static string Authority(HttpContext http) => ServerUrl(http) + "/adfs";

        private object GetOAuthInfo(Call call) => new JObject
        {
            ["Authority"] = Authority(call.Http),
            ["ClientID"] = _app.Server["OAuthClientID"],
            ["RedirectURI"] = "urn:ietf:wg:oauth:2.0:oob",
            ["ResourceURI"] = ServerUrl(call.Http)
        };

        /// <summary>The authority's token endpoint: a user name and password of the users for an access token.</summary>
        private async Task IssueAccessTokenAsync(HttpContext http)
        {
            var form = await http.Request.ReadFormAsync();
            try
            {
                // The form's grant_type and client_id are never read in this stub, unlike an OAuth
                // 2.0 token endpoint, which requires grant_type and answers invalid_request when
                // it is missing; here any form with a known, enabled user name and a matching
                // password gets an access token.
                var user = CheckUser(new JObject { ["UserName"] = form["username"].ToString(), ["Password"] = form["password"].ToString() });
                var accessToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
                _accessTokens[accessToken] = ((string)user["UserName"], DateTime.UtcNow + AccessTokenLifetime);
                await WriteJsonAsync(http, new JObject { ["access_token"] = accessToken, ["token_type"] = "bearer", ["expires_in"] = (int)AccessTokenLifetime.TotalSeconds });
            }
            catch (Fault refused)
            {
                http.Response.StatusCode = 400;
                await WriteJsonAsync(http, new JObject { ["error"] = "invalid_grant", ["error_description"] = refused.Message });
            }
        }

        private object UploadLogs(Call call)
        {
            var folder = Path.Combine(_dataFolder, "logs");
            Directory.CreateDirectory(folder);
            var user = call.Token?.Value<string>("UserName");
            var name = string.IsNullOrWhiteSpace(user) ? "anonymous" : string.Concat(user.Split(Path.GetInvalidFileNameChars()));
            File.AppendAllText(Path.Combine(folder, name + ".jsonl"), call.String("JsonLogLines") + "\n");
            return true;
        }
    }
}

/*
 * Authenticate yields an MSAL AuthenticationResult, takes a nullable log level and can be
 * cancelled; ClearTokenCache drops cached tokens.
 */
using Microsoft.Identity.Client;
using System.Threading;
using System.Threading.Tasks;
using MiriTro.Managers.Web;

namespace MiriTro.Interfaces
{
    public interface IOAuth
    {
        Task<AuthenticationResult> Authenticate(string authority, string resourceURI, string clientID, string redirectURI, int? logLevel, CancellationToken cancellationToken);
        void ClearTokenCache();
    }
}

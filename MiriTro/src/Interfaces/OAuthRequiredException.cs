using System;

namespace MiriTro.Interfaces
{
    /// <summary>
    /// Exception to be thrown from non UI authenticaton, to be handled by display authentication UI then trying again.
    /// </summary>
    public class OAuthRequiredException : Exception
    {
        public string Authority { get; private set; }
        public string ClientID { get; private set; }
        public string Resource { get; private set; }

        /// <summary>
        /// Derives the authority from the response address and uses the client ID as the resource
        /// as well.
        /// </summary>
        public OAuthRequiredException(Uri responseUri, string clientID)
            : this(BuildAuthorityFromResponseUri(responseUri), clientID, clientID)
        {
        }

        public OAuthRequiredException(string authority, string clientID, string resource)
        {
            this.Authority = authority;
            this.ClientID = clientID;
            this.Resource = resource;
        }

        private static string BuildAuthorityFromResponseUri(Uri responseUri)
        {
            return responseUri.Scheme + "://" + responseUri.Authority + responseUri.LocalPath.Replace("/oauth2/authorize", "");
        }
    }
}

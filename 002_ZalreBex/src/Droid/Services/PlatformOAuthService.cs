using MiriTro.Services;
using Xamarin.Forms;
using Microsoft.Identity.Client;

namespace ZalreBex.Droid.Services
{
    class PlatformOAuthService : OAuthService
    {
        protected override PublicClientApplicationBuilder BuildClientApplication(PublicClientApplicationBuilder builder)
        {
            return builder.WithParentActivityOrWindow(() => Forms.Context);
        }
    }
}

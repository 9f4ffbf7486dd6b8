/*
 * Adapts the MSAL public client builder for Android by supplying a callback that returns the
 * current Forms context as the parent activity.
 */
using MiriTro.Services;
using Xamarin.Forms;
using Microsoft.Identity.Client;

[assembly: Xamarin.Forms.Dependency(typeof(ZalreBex.Droid.Services.PlatformOAuthService))]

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

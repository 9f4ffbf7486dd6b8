/*
 * Extends IServerConnection with identity, server type, credential kind, a saved-credentials flag,
 * a display name and OAuth info; only ID is settable. The enums number their members implicitly
 * from zero.
 */
using MiriTro.Managers.Web;
using MiriTro.ServerModels;

namespace MiriTro.Interfaces
{
    public enum CredentialTypes
    {
        SQL,
        Windows
    }

    public enum ServerTypes
    {
        Premise,
        PremiseOAuth,
        Cloud_Unused
    }

    public interface IServer : IServerConnection
    {
        string ID { get; set; }
        string ServerName { get; }
        string PremiseUrl { get; }
        ServerTypes ServerType { get; }
        CredentialTypes CredentialType { get; }
        bool CredentialsSaved { get; }
        string DisplayServerName { get; }
        OAuthInfo OAuthInfo { get; }
    }
}

/*
 * User name, password and connection URL, all read-only.
 */
using MiriTro.Managers.Web;

namespace MiriTro.Interfaces
{
    public interface IServerConnection
    {
        string Password { get; }
        string UserName { get; }

        string ConnectionURL { get; }
    }
}

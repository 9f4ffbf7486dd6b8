/*
 * Holds a server's type, description, URL and username as plain settable properties, with no
 * validation.
 */
namespace MiriTro.Managers
{
    public class AppLinkServerInfo
    {
        public Interfaces.ServerTypes ServerType { get; set; }

        public string Description { get; set; }

        public string URL { get; set; }

        public string Username { get; set; }
    }
}

/*
 * Async Init, plus device ID, version, and an update check and install.
 */
using System.Threading.Tasks;

namespace MiriTro.Interfaces
{
    public interface IVersionInfoService
    {
        Task Init();
        string DeviceId { get; }
        string Version { get; }
        bool CanPerformUpdate();
        void InstallUpdate(string dest);
    }
}

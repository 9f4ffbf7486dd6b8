/*
 * A network status enum plus checks: the current connection kind, and async reachability of a host
 * within a timeout, with a general form and a Wi-Fi form.
 */
using System;
using System.Threading.Tasks;

namespace MiriTro.Interfaces
{
    public enum NetworkStatus
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaWiFiNetwork,
        ReachableViaUnknownNetwork
    }

    public interface INetwork
    {
        NetworkStatus InternetConnectionStatus();

        Task<bool> IsReachableByWifi(string host, TimeSpan timeout);

        Task<bool> IsReachable(string host, TimeSpan timeout);
    }
}

/*
 * Reports whether the server's host is reachable, querying the platform network service at most
 * once per second and returning the cached answer in between. The Wi-Fi-only setting switches to a
 * Wi-Fi-specific check. Any error is logged and treated as reachable.
 */
using System;
using System.Threading.Tasks;
using MiriTro.Interfaces;
using MiriTro.Utilities;
using Xamarin.Forms;

namespace MiriTro.Managers
{
    public static class NetworkManager
    {
        private static readonly TimeSpan MIN_CHECK_INTERVAL = TimeSpan.FromSeconds(1);
        /// <summary>
        /// MinValue makes the first call always run a query.
        /// </summary>
        private static DateTime _lastCheckedTime = DateTime.MinValue;
        private static bool _isHostReachable = true;

        public static async Task<bool> IsHostReachable(IServerConnection server)
        {
            try
            {
                if (DateTime.Now - _lastCheckedTime > MIN_CHECK_INTERVAL)
                {
                    _isHostReachable = await QueryIsHostReachable(server);
                    // Stamped after the query, so the one-second window starts when the answer
                    // arrives. After an exception it is not updated, and the next call queries
                    // again.
                    _lastCheckedTime = DateTime.Now;
                }
                return _isHostReachable;
            }
            catch (Exception ex)
            {
                LogManager.Error(ex, nameof(NetworkManager) + "." + nameof(IsHostReachable));
                // Errors, such as a ConnectionURL that Uri cannot parse, report the host as
                // reachable.
                return true;
            }
        }

        private static Task<bool> QueryIsHostReachable(IServerConnection server)
        {
            using (StopWatch.Create(nameof(QueryIsHostReachable)))
            {
                var networkService = DependencyService.Get<INetwork>();
                var hostUri = new Uri(server.ConnectionURL).Host;
                // Only the host name is checked, with a 500 ms timeout.
                var timeout = new TimeSpan(0, 0, 0, 0, 500);
                if (SettingsManager.WifiOnly.Value)
                {
                    return networkService.IsReachableByWifi(hostUri, timeout);
                }
                return networkService.IsReachable(hostUri, timeout);
            }
        }
    }
}

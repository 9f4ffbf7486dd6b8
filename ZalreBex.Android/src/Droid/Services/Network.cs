/*
 * Reports the connection type of Android's active network, and checks host reachability with an
 * ICMP ping. It makes that check only when a network is connected, or for IsReachableByWifi only
 * over WiFi.
 */
using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Android.Content;
using Android.Net;
using MiriTro.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(ZalreBex.Droid.Services.Network))]
namespace ZalreBex.Droid.Services
{
    /// <summary>
    /// The active network from Android's connectivity service; a host counts as reachable when it
    /// answers a ping within the timeout.
    /// </summary>
    public class Network : INetwork
    {
        public NetworkStatus InternetConnectionStatus()
        {
#pragma warning disable CS0618
            var connectivityManager = (ConnectivityManager)Forms.Context.GetSystemService(Context.ConnectivityService);
#pragma warning restore CS0618
            var networkInfo = connectivityManager?.ActiveNetworkInfo;
            if (networkInfo == null || !networkInfo.IsConnected)
                return NetworkStatus.NotReachable;

            // Network types other than WiFi and mobile, Ethernet for one, report an unknown
            // network.
            return networkInfo.Type switch
            {
                ConnectivityType.Wifi => NetworkStatus.ReachableViaWiFiNetwork,
                ConnectivityType.Mobile => NetworkStatus.ReachableViaCarrierDataNetwork,
                _ => NetworkStatus.ReachableViaUnknownNetwork
            };
        }

        public async Task<bool> IsReachableByWifi(string host, TimeSpan timeout)
        {
            // The && short-circuits, so no ping is sent unless the active network is WiFi.
            return InternetConnectionStatus() == NetworkStatus.ReachableViaWiFiNetwork && await IsReachable(host, timeout);
        }

        public async Task<bool> IsReachable(string host, TimeSpan timeout)
        {
            if (InternetConnectionStatus() == NetworkStatus.NotReachable)
                return false;

            try
            {
                using (var ping = new Ping())
                {
                    // The timeout is truncated to whole milliseconds.
                    var reply = await ping.SendPingAsync(host, (int)timeout.TotalMilliseconds);
                    return reply.Status == IPStatus.Success;
                }
            }
            catch (PingException)
            {
                // Only PingException is caught; any other exception, such as one for a null host,
                // propagates.
                return false;
            }
        }
    }
}

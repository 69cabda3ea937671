// Stand-in for Xamarin.Essentials.Connectivity / NetworkAccess: this machine's network, which a test or host can switch.
using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { None, Internet }

    public static class Connectivity
    {
        static NetworkAccess? switched;

        /// <summary>Internet while a non-loopback interface is up, unless SetNetworkAccess has switched it.</summary>
        public static NetworkAccess NetworkAccess => switched ?? MachineAccess();

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>Switches the network state for the whole process and raises ConnectivityChanged when it changes.</summary>
        public static void SetNetworkAccess(NetworkAccess access)
        {
            var before = NetworkAccess;
            switched = access;
            if (before != access)
                ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access == NetworkAccess.Internet));
        }

        static NetworkAccess MachineAccess()
        {
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up
                    && n.NetworkInterfaceType != NetworkInterfaceType.Loopback) ? NetworkAccess.Internet : NetworkAccess.None;
            }
            catch (NetworkInformationException)
            {
                return NetworkAccess.None;
            }
        }
    }
}

// Stand-in for Plugin.Connectivity (CrossConnectivity, IConnectivity, ConnectivityChangedEventHandler/EventArgs).
// The state is the Xamarin.Essentials stand-in's Connectivity: this machine's network, switched by
// Xamarin.Essentials.Connectivity.SetNetworkAccess, whose changes are raised here too.
using Plugin.Connectivity.Abstractions;
using Xamarin.Essentials;

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : global::ConnectivityChangedEventArgs
    {
        public ConnectivityChangedEventArgs(bool isConnected) : base(isConnected) { }
    }

    public delegate void ConnectivityChangedEventHandler(object sender, ConnectivityChangedEventArgs e);

    public interface IConnectivity
    {
        bool IsConnected { get; }

        event ConnectivityChangedEventHandler ConnectivityChanged;
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new MachineConnectivity();

        sealed class MachineConnectivity : IConnectivity
        {
            public MachineConnectivity() =>
                Xamarin.Essentials.Connectivity.ConnectivityChanged += (s, e) =>
                    ConnectivityChanged?.Invoke(this, new Abstractions.ConnectivityChangedEventArgs(e.IsConnected));

            public bool IsConnected => Xamarin.Essentials.Connectivity.NetworkAccess == NetworkAccess.Internet;

            public event ConnectivityChangedEventHandler ConnectivityChanged;
        }
    }
}

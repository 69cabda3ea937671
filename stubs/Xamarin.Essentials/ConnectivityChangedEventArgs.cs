// Stand-in for the connectivity change arguments of Xamarin.Essentials and Plugin.Connectivity.
// Declared in the global namespace on purpose: files that import both packages write the bare name,
// and a global type is found before the names their usings bring in (no CS0104).
// Plugin.Connectivity.Abstractions.ConnectivityChangedEventArgs derives from it.
using System;

public class ConnectivityChangedEventArgs : EventArgs
{
    public ConnectivityChangedEventArgs(bool isConnected) => IsConnected = isConnected;

    public bool IsConnected { get; }
}

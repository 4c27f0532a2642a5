// Stand-in for Microsoft.Maui.Essentials: Connectivity / IConnectivity, NetworkAccess and
// ConnectivityChangedEventArgs (Microsoft.Maui.Networking). The host is online (Internet); setting
// NetworkAccess (going offline or back) raises ConnectivityChanged.
namespace Microsoft.Maui.Networking;

public enum NetworkAccess
{
    Unknown,
    None,
    Local,
    ConstrainedInternet,
    Internet
}

public partial class ConnectivityChangedEventArgs : EventArgs
{
    public ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;

    public NetworkAccess NetworkAccess { get; }
}

public partial interface IConnectivity
{
    NetworkAccess NetworkAccess { get; }
    event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
}

public static partial class Connectivity
{
    private static IConnectivity _current;

    public static IConnectivity Current
    {
        get => _current ??= new ConnectivityImplementation();
        set => _current = value;
    }
}

public partial class ConnectivityImplementation : IConnectivity
{
    private NetworkAccess _networkAccess = NetworkAccess.Internet;

    public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

    public NetworkAccess NetworkAccess
    {
        get => _networkAccess;
        // MAUI's NetworkAccess has no setter, and the platform raises ConnectivityChanged. Here,
        // only setting a different value raises it.
        set
        {
            if (_networkAccess == value) return;
            _networkAccess = value;
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(value));
        }
    }
}

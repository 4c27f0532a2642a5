/*
 * Reports connectivity and raises an event carrying the new state.
 */
namespace ObleVex.Core.Services;

public interface IConnectivityProvider
{
    bool IsConnected { get; }
    event EventHandler<bool> ConnectivityChanged;
}

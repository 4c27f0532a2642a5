/*
 * Immutable positional record carrying one boolean, IsConnected, with value-based equality.
 */
namespace ObleVex.Core.Messages;

public record ConnectivityChangedMessage(bool IsConnected);

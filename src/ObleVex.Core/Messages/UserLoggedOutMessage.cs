/*
 * Immutable positional record carrying one boolean, IsLoggedOut, with value-based equality.
 */
namespace ObleVex.Core.Messages;

public record UserLoggedOutMessage (bool IsLoggedOut);

namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Represents the initiation payload required to begin a cryptographic user session handshake protocol with the Web API.
/// </summary>
public class LoginRequest : AuthenticatedRequest
{
    /// <summary> The matching account name or network email identification context key mapped to the user. Email is converted to lowercase when processed for a proper backend UNIQUE index to be useful. </summary>
    public required string Username { get; set; }

    /// <summary> The matching clear-text password string payload. Implementations must enforce TLS transit channels. </summary>
    public required string Password { get; set; }
}

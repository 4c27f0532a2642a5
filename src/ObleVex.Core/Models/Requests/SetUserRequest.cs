namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Encapsulates the initial authenticated payload required to isolate, provision, and register a user environment on the server.
/// </summary>
public class SetUserRequest : AuthenticatedRequest
{
    /// <summary> The matching account name or network email identification context key mapped to the user. Email is converted to lowercase when processed for a proper backend UNIQUE index to be useful. </summary>
    public required string Username { get; set; }

    /// <summary> The matching clear-text password string payload. Implementations must enforce TLS transit channels. </summary>
    public required string Password { get; set; }

    /// <summary> The unique country identifier associated with this registration. Used for culture-specific mobile validation. </summary>
    public required int Country { get; set; }

    /// <summary> The regional Culture Code identifier for the telephony standard (e.g., "es-MX", "en-US"). </summary>
    public required string CultureCode { get; set; }

    /// <summary> The cellular serial phone number chain string block values associated with the user profile provisioning sequence. </summary>
    public required string Phone { get; set; }

    /// <summary> The optional trial campaign promotional string used securely during the registration processor execution. </summary>
    public string? Coupon { get; set; }
}

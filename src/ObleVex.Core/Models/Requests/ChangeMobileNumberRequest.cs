namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Represents the core request payload required to change an established mobile number for an existing user account.
/// </summary>
public class ChangeMobileNumberRequest : AuthenticatedRequest
{
    /// <summary> The unique country identifier associated with the user's new phone number. </summary>
    public required int Country { get; set; }

    /// <summary> The regional Culture Code identifier for the telephone region (e.g., "es-MX", "en-US"). </summary>
    public required string CultureCode { get; set; }

    /// <summary> The registered full mobile phone number of the client being activated. </summary>
    public required string Phone { get; set; }
}

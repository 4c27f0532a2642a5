namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Encapsulates the authenticated data payload structure required to evaluate a user password string validation.
/// </summary>
public class CheckPasswordRequest : AuthenticatedRequest
{
    /// <summary>
    /// The plain text password string input by the user to be securely evaluated against the stored secondary layer profile.
    /// </summary>
    public required string Password { get; set; }
    /// <summary>
    /// Optional, unlike Password; an object initializer may leave it null.
    /// </summary>
    public string? OpType { get; set; }
}

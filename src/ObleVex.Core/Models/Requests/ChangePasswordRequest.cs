namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Encapsulates the authenticated data payload required to properly execute a change of password request. 
/// </summary>
public class ChangePasswordRequest : AuthenticatedRequest
{
    /// <summary> The new password string the user wants to establish for their account. </summary>
    public required string NewPassword { get; set; }

    /// <summary> The language code for SMS notifications (e.g., "es-MX", "en-US"). </summary>
    public required string SmsLang { get; set; }
}

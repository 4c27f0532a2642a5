namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Encapsulates the authenticated payload required to execute an account password reset operation.
/// </summary>
public class ResetPasswordRequest : AuthenticatedRequest
{
    /// <summary> The unique account instance identifier code owning the credential update. </summary>
    public string Uid { get; set; } = string.Empty;

    /// <summary> The new password string the user wants to establish for their account. </summary>
    public string NewPassword { get; set; } = string.Empty;
}

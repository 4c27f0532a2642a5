namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Encapsulates the full contextual data required to execute an account recovery sequence when a
/// user has lost access to their mobile device and an active SIM slot.
/// </summary>
public class LostPhoneForgotRequest : AuthenticatedRequest
{
    /// <summary> The unique account instance identifier code used to authenticate the user record lookup. </summary>
    public required string Uid { get; set; }

    /// <summary> The manual backup texture configuration token string provided by the user to authenticate device loss identity. </summary>
    public required string RecoveryCode { get; set; }

    /// <summary> The unique country identifier associated with this request. Used for culture-specific mobile validation. </summary>
    public required int Country { get; set; }

    /// <summary> The regional Culture Code identifier for the telephony standard (e.g., "es-MX", "en-US"). </summary>
    public required string CultureCode { get; set; }

    /// <summary> The alternative cellular serial phone number chain string block to replace the registered contact. </summary>
    public required string Phone { get; set; }
}

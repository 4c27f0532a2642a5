namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Encapsulates the data required to replace the registered mobile number of a user who lost the phone,
/// authenticated by the user's PUK.
/// </summary>
public class LostPhoneRequest : AuthenticatedRequest
{
    /// <summary> The unique account instance identifier code used to authenticate the user record lookup. </summary>
    public required string Uid { get; set; }

    /// <summary> The personal unblocking key proving the identity of the user. </summary>
    public required string Puk { get; set; }

    /// <summary> The unique country identifier associated with this request. Used for culture-specific mobile validation. </summary>
    public required int Country { get; set; }

    /// <summary> The regional Culture Code identifier for the telephony standard (e.g., "es-MX", "en-US"). </summary>
    public required string CultureCode { get; set; }

    /// <summary> The new mobile number replacing the registered contact. </summary>
    public required string Phone { get; set; }
}

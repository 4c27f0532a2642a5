namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Encapsulates the payload containing the verification handshake required to accept a cryptographic OTP sequence match.
/// </summary>
public class ValOtpRequest : AuthenticatedRequest
{
    /// <summary> The unique account instance identifier code undergoing the verification matching sequence. </summary>
    public required string Uid { get; set; }

    /// <summary> The raw cleartext validation digit chain input data block matching the cellular SMS dispatch. </summary>
    public required string Otp { get; set; }

    /// <summary> The verification task classification key string (e.g., "recover_account", "reveal_puk_code"). </summary>
    public required string Optype { get; set; }
}

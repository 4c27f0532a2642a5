namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Encapsulates the payload configuration required to dispatch a cryptographic OTP token towards the client device network endpoint.
/// </summary>
public class ReqOtpRequest : AuthenticatedRequest
{
    /// <summary> The unique account instance identifier code requesting the dispatch sequence. </summary>
    public required string Uid { get; set; }

    /// <summary> The language code for SMS notifications (e.g., "es-MX", "en-US"). </summary>
    public required string SmsLang { get; set; }

    /// <summary> The authentication parameter descriptor invoking the OTP generation (e.g., Login, Recovering, Puk, ChangePhone). </summary>
    public required string OpType { get; set; }

    /// <summary> The optional quantity of OTP dispatch retries requested by the client. </summary>
    public short Requests { get; set; }
}

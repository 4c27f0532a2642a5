namespace ObleVex.Core.Models.Responses;

/// <summary>
/// Represents fundamental security and environmental metadata for the mobile/desktop application.
/// </summary>
public class AppBaseInfo
{
    /// <summary> The unique device identifier used to register the client. </summary>
    public string UniqueId { get; set; } = string.Empty;

    /// <summary> The timestamp of when the client was recorded. </summary>
    public DateTime Creation { get; set; }

    /// <summary> The language used for SMS notifications. </summary>
    public string SmsLang { get; set; } = string.Empty;

    /// <summary> The number of supported languages currently configured. </summary>
    public int LangCount { get; set; }

    /// <summary> Comma-separated list of mobile prefixes supported for validation. </summary>
    public string MobilePrefixes { get; set; } = string.Empty;

    /// <summary> Promotional code associated with the client session. </summary>
    public string CouponCode { get; set; } = string.Empty;

    /// <summary> The current authorization or subscription security level of the user. </summary>
    public byte Level { get; set; }
}

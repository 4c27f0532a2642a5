using System.Text.Json.Serialization;

namespace ObleVex.Core.Models.Responses;

/// <summary>
/// Represents an external system notification or alert objected associated with a user account.
/// </summary>
public class UserAlerts
{
    /// <summary> The body message of the user alert. </summary>
    [JsonPropertyName("MESSAGE_BODY")]
    public string MessageBody { get; set; } = string.Empty;

    /// <summary> The timestamp marking when the alert was recorded or issued. </summary>
    [JsonPropertyName("CREATION_DATE")]
    public DateTime CreationDate { get; set; }

    /// <summary> Numeric value representing visual weight or urgency level (0.Info, 1.Warning, 2.Critical). </summary>
    [JsonPropertyName("SEVERITY")]
    public byte Severity { get; set; }
}

using System.Text.Json.Serialization;

namespace ObleVex.Core.Models.Responses;

/// <summary>
/// Represents the base contract for all service operation results in the ObleVex architecture.
/// Distinguishes functional rejections from structural system failures.
/// </summary>
public class ServiceOperationResult
{
    /// <summary> The canonical retcode code indicating outcome status (0 for strict success). </summary>
    [JsonPropertyName("RETCODE")]
    public short RetCode { get; set; }

    /// <summary> The machine-readable literal constant name defining the status context. </summary>
    [JsonPropertyName("RETCODE_CONSTANT")]
    public string? RetCodeConstant { get; set; }

    /// <summary> The human-readable message detailing the execution result. </summary>
    [JsonPropertyName("MESSAGE")]
    public string? Message { get; set; }

    /// <summary> The primary integer returned value (e.g., remaining OTP retries). </summary>
    [JsonPropertyName("RETURNED_NUMERIC_VALUE")]
    public long? ReturnedNumericValue { get; set; }

    /// <summary> Additional context values returned upon failures (e.g., a secondary recovery code). </summary>
    [JsonPropertyName("RETURNED_TEXT_VALUE")]
    public string? ReturnedTextValue { get; set; }

    /// <summary> Structural stamp injected at the network boundary level to route the discriminated union correctly. </summary>
    [JsonIgnore]
    public ServiceErrorKind ErrorKind { get; set; } = ServiceErrorKind.None;

    /// <summary>Evidentiary boolean flag confirming if the matching HTTP channel connection experienced structural failure.</summary>
    [JsonIgnore]
    public bool IsTechnicalError => ErrorKind is not ServiceErrorKind.None;
}

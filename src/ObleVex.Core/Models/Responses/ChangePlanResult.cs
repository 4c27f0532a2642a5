using System.Text.Json.Serialization;

namespace ObleVex.Core.Models.Responses;

/// <summary>
/// Standard response container for subscription upgrade or downgrade validations.
/// </summary>
public class ChangePlanResult : ServiceOperationResult
{
    /// <summary> The corrected or newly established renewal boundary. </summary>
    [JsonPropertyName("DT_PERIOD_END")]
    public DateTime? DtPeriodEnd { get; set; }

    /// <summary> The cumulative footprint of data stored by the client (expressed in bytes). </summary>
    [JsonPropertyName("USED_BYTES")]
    public long? UsedBytes { get; set; }

    /// <summary> Space threshold (in bytes) strictly required to unlock the selected target level. </summary>
    [JsonPropertyName("REQUIRED_BYTES")]
    public long? RequiredBytes { get; set; }

    /// <summary> Quantity of available storage assigned to the client (expressed in bytes). </summary>
    [JsonPropertyName("CAPACITY_BYTES")]
    public long? CapacityBytes { get; set; }
}

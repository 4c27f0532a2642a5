using System.Text.Json.Serialization;

namespace ObleVex.Core.Models.Responses;

/// <summary>
/// Encapsulates the detailed diagnostics execution context regarding an active user subscription record.
/// </summary>
public class SubscriptionInfoResult : ServiceOperationResult
{
    /// <summary> Aggregate authorization level scale mapping the overall operation profile. </summary>
    [JsonPropertyName("LEVEL")] public byte Level { get; set; }

    /// <summary> Master flag signaling if an active cryptographic subscription binding exists for this client. </summary>
    [JsonPropertyName("HAS_SUBSCRIPTION")] public bool HasSubscription { get; set; }

    /// <summary> Human-readable profile status string (e.g., "Active", "Expired", "Cancelled", "Pending"). </summary>
    [JsonPropertyName("STATUS_NAME")] public string? StatusName { get; set; }

    /// <summary> The effective functional plan level actively processing quotas. </summary>
    [JsonPropertyName("SUB_LEVEL")] public byte? SubLevel { get; set; }

    /// <summary> The operational financial cycle unit configuration tracking current active capacity. </summary>
    [JsonPropertyName("BILLING_PERIOD")] public byte? BillingPeriod { get; set; }

    /// <summary> The ISO-4217 currency code backing the current contract SKU. </summary>
    [JsonPropertyName("CURRENCY_CODE")] public string? CurrencyCode { get; set; }

    /// <summary> The uppermost initiation benchmark logging when the contract attached to the account was opened. </summary>
    [JsonPropertyName("DT_START")] public DateTime? DtStart { get; set; }

    /// <summary> The expiration deadline date representing the boundary wall which terminates current service provision. </summary>
    [JsonPropertyName("DT_PERIOD_END")] public DateTime? DtPeriodEnd { get; set; }

    /// <summary> Forecasted future subscription tier tier tracking an upcoming scheduled lifecycle transition. </summary>
    [JsonPropertyName("NEXT_LEVEL")] public byte? NextLevel { get; set; }

    /// <summary> Upcoming forecasted settlement installment calendar interval tracking rules. </summary>
    [JsonPropertyName("NEXT_BILLING_PERIOD")] public byte? NextBillingPeriod { get; set; }

    /// <summary> Indicates whether the system is operating under a grace period fallback configuration limit. </summary>
    [JsonPropertyName("IN_GRACE")] public bool InGrace { get; set; }

    /// <summary> Determines if the active subscriber context is structurally authorized to submit cancellation lifecycle operations. </summary>
    [JsonPropertyName("CAN_CANCEL")] public bool CanCancel { get; set; }

    /// <summary> Determines if a paused contract profile binding meets the formal structural criteria to be re-opened. </summary>
    [JsonPropertyName("CAN_RESUME")] public bool? CanResume { get; set; }

    /// <summary> Diagnostic switch detecting if the underlying provisioning entity is suspended at the backend layer. </summary>
    [JsonPropertyName("ON_HOLD")] public bool OnHold { get; set; }
}

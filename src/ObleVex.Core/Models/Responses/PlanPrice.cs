using System.Text.Json.Serialization;

namespace ObleVex.Core.Models.Responses;

/// <summary>
/// Represents a discrete commercial injection schedule matching payment metrics and capacity boundaries.
/// </summary>
public class PlanPrice
{
    /// <summary> The corresponding plan tier level identifier. </summary>
    [JsonPropertyName("LEVEL")] public byte Level { get; set; }

    /// <summary> The capacity allocation (expressed in bytes) granted to the user under this plan configuration. </summary>
    [JsonPropertyName("SPACE_BYTES")] public long SpaceBytes { get; set; }

    /// <summary> Identifier code representing the billing cycle frequency (e.g., monthly, annually, semiannually). </summary>
    [JsonPropertyName("ID_BILLING_PERIOD")] public byte BillingPeriod { get; set; }

    /// <summary> The subscription cost expressed in the currency's minor unit denomination. </summary>
    [JsonPropertyName("AMOUNT_MINOR")] public long AmountMinor { get; set; }

    /// <summary> The financial currency representation format symbol. </summary>
    [JsonPropertyName("SYMBOL")] public string Symbol { get; set; } = default!;

    /// <summary> The official ISO-4217 currency code designation. </summary>
    [JsonPropertyName("CURRENCY_CODE")] public string CurrencyCode { get; set; } = string.Empty;

    /// <summary> The exponential modifier defining the minor unit alignment for the selected currency parameter. </summary>
    [JsonPropertyName("MINOR_UNIT")] public byte MinorUnit { get; set; } = 2;
}

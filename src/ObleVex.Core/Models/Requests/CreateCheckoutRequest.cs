namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Represents the execution model to open a capacity upgrade packaging requests directed towards the gateway layer.
/// </summary>
public class CreateCheckoutRequest : AuthenticatedRequest
{
    /// <summary> The target cumulative plan level mapping to which this account instance is migrating. </summary>
    public byte Level { get; set; }
    /// <summary> The financial processing frequency scale (Monthly, Semiannual, or Annual installment group pattern). </summary>
    public byte BillingPeriod { get; set; }
}

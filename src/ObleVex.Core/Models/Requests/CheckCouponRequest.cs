namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Encapsulates the authenticated payload required to validate a user promotional coupon string against the backend database.
/// </summary>
public class CheckCouponRequest : AuthenticatedRequest
{
    /// <summary> The promotional coupon string value input by the user during form execution to be validated. </summary>
    public required string Coupon { get; set; }
}

namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Represents the payload request to evaluate the availability or format status of a target chain of digits.
/// </summary>
public class CheckMobileNumberRequest : AuthenticatedRequest
{
    /// <summary> The cellular serial digit chain string stripped of prefix criteria configuration characters. </summary>
    public required string Mobile { get; set; }
}

namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Represents a lightweight execution payload used to renew content expiration or retention windows.
/// </summary>
public class TouchRequest : AuthenticatedRequest
{
    /// <summary>
    /// The unique system identifier (UUID) referencing the target content entity.
    /// </summary>
    public required string UuidContent { get; set; }
}

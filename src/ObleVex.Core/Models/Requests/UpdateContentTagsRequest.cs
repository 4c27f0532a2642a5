namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Represents the request payload required to bind or update manual semantic descriptors (tags) for a target content entity.
/// </summary>
public class UpdateContentTagsRequest : AuthenticatedRequest
{
    /// <summary>
    /// Required content identifier; the Tags value below may be left null.
    /// </summary>
    public required string UuidContent { get; set; }
    public string? Tags { get; set; }
}

namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Represents the request payload required to retrieve all semantic tags attached to a specific content entity.
/// </summary>
public class ContentTagsRequest : AuthenticatedRequest
{
    /// <summary>
    /// Required, so every request must name the content whose tags are read.
    /// </summary>
    public required string UuidContent {get; set; }
}

namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Represents a request to fetch detailed categorization and frequency analytics for a specific file category.
/// </summary>
public class CategoryStatsRequest : AuthenticatedRequest
{
    /// <summary>
    /// The target category name or identifier (e.g., "Image", "Video", "Document").
    /// </summary>
    public required string CategoryName { get; set; }
}

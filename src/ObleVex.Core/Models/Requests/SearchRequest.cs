namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Represents a request to retrieve a high-level summary of stored content with dynamic filtering capabilities.
/// </summary>
public class SearchRequest : AuthenticatedRequest
{
    /// <summary>
    /// Bitwise filter selector representing the target ownership/origin categories (e.g., Owned, Shared, or Both).
    /// </summary>
    public byte Filter { get; set; }

    /// <summary>
    /// Optional semantic keywords or format tags used to query specific file extraction pools (e.g., "pdf,png,pptx").
    /// </summary>
    public string? Tags { get; set; }
}

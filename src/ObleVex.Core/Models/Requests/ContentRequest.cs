namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Represents an extended request to retrieve paginated content summaries with comprehensive advanced filtering capabilities.
/// </summary>
public class ContentRequest : AuthenticatedRequest
{
    /// <summary>
    /// Comma-separated list of tag identifiers or names to filter.
    /// </summary>
    public string? Tags { get; set; }

    /// <summary>
    /// Maximum number of records to retrieve (defaults to 50 server-side).
    /// </summary>
    public int? Top { get; set; }

    /// <summary>
    /// Number of records to skip in the collection (for pagination).
    /// </summary>
    public int? Skip { get; set; }

    /// <summary>
    /// Comma-separated categories to filter by (e.g., "Multimedia", "Document", "Image").
    /// </summary>
    public string? Categories { get; set; }

    /// <summary>
    /// Partial text matching filter applied against the content name.
    /// </summary>
    public string? NameContains { get; set; }

    /// <summary>
    /// Minimum upload date boundary (UTC).
    /// </summary>
    public DateTime? UploadFromUtc { get; set; }

    /// <summary>
    /// Maximum upload date boundary (UTC).
    /// </summary>
    public DateTime? UploadToUtc { get; set; }

    /// <summary>
    /// Comma-separated raw file extensions to filter by (e.g. "mp4", "jpg", "pdf").
    /// Takes precedence over client-side extension substring validation.
    /// </summary>
    public string? Extensions { get; set; }
}

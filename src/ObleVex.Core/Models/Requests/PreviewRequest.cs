namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Represents a request to fetch the high-resolution secondary preview for a specific content asset (e.g. video preview, high res image) from the remote repository.
/// </summary>
public class PreviewRequest : AuthenticatedRequest
{
    /// <summary>
    /// The unique cloud identifier (UUID) corresponding to the content asset to retrieve the preview for.
    /// </summary>
    public required string IdContent { get; set; }
}

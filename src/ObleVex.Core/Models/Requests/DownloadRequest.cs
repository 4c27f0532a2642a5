namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Represents a request to retrieve the full content of a file from the remote repository.
/// </summary>
public class DownloadRequest : AuthenticatedRequest
{
    /// <summary>
    /// The unique cloud identifier (UUID) corresponding to the binary file asset.
    /// </summary>
    public required string BlobName { get; set; }
    
    /// <summary>
    /// The original file name preserved during the metadata search sequence.
    /// </summary>
    public required string OriginalFileName { get; set; }
    
    /// <summary>
    /// The static file type indicator (e.g., "image/png", "video/mp4", "application/pdf").
    /// </summary>
    public required string MimeType { get; set; }
}

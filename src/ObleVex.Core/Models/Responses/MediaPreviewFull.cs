namespace ObleVex.Core.Models.Responses;

/// <summary>
/// Represents the data model structure for high-resolution multimedia previews (video, GIF) 
/// including structural dimensional metadata.
/// </summary>
public class MediaPreviewFull
{
    /// <summary> Raw byte stream content containing the media stream preview (typically .mp4, .webm, or .gif). </summary>
    public byte[] MediaData { get; set; } = [];

    /// <summary> Cached length footprint of the video element in seconds, optimized to restrict heavy file reads. </summary>
    public decimal PreviewDuration { get; set; }

    /// <summary> The standard MIME format identifier of the item (e.g., "video/mp4"). </summary>
    public string MimeType { get; set; } = string.Empty;
}

namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Represents the data model structure for dynamic or static content thumbnails.
/// </summary>
public class Thumbnail
{
    /// <summary> The unique identifier of the media asset (UUID). </summary>
    public string UuidContent { get; set; } = string.Empty;

    /// <summary> Raw byte stream content containing the thumbnail image in .webp format. </summary>
    public byte[] ThumbnailData { get; set; } = [];

    /// <summary> The thumbnail width in pixels. </summary>
    public int? Width { get; set; }

    /// <summary> The thumbnail height in pixels. </summary>
    public int? Height { get; set; }

    /// <summary> The MIME type of the image stream (defaults to image/webp). </summary>
    public string MimeType { get; set; } = "image/webp";

    /// <summary> Processing timestamp indicating when the asset was generated on the backend. </summary>
    public DateTime GeneratedAt { get; set; } = DateTime.Now;
}

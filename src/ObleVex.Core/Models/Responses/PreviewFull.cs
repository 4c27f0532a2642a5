namespace ObleVex.Core.Models.Responses;

/// <summary>
/// Represents the data model structure for high-resolution image previews including dimensions.
/// </summary>
public class PreviewFull
{
    /// <summary> Raw byte stream content containing the preview image in .webp format. </summary>
    public byte[] ImageData { get; set; } = [];

    /// <summary> The preview width in pixels. </summary>
    public int Width { get; set; }

    /// <summary> The preview height in pixels. </summary>
    public int Height { get; set; }

    /// <summary> The MIME type of the image stream (defaults to image/webp). </summary>
    public string MimeType { get; set; } = "image/webp";
}

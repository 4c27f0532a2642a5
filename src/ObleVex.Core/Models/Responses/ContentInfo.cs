namespace ObleVex.Core.Models.Responses;

/// <summary>
/// Comprehensive metadata model detailing file attributes, audit footprints, and cached media payloads.
/// Recommended as the standard data source to feed the ContentViewModel.
/// </summary>
public class ContentInfo
{
    /// <summary> Primary key identifier (UUID represented as string). </summary>
    public string? IdContent { get; set; }

    /// <summary> Original file name. </summary>
    public string? Name { get; set; }

    /// <summary> File file extension category. </summary>
    public string? Extension { get; set; }

    /// <summary> File categorization (e.g., "Image", "Video", "Audio", "Document"). </summary>
    public string? Category { get; set; }

    /// <summary> File byte size (Weight). </summary>
    public long Length { get; set; }

    /// <summary> Media clip duration in seconds (null when content is static). </summary>
    public int? Duration { get; set; }

    /// <summary> Upload timestamping. </summary>
    public DateTime UploadDate { get; set; }

    /// <summary> Security or sharing metric score. </summary>
    public int Score { get; set; }

    /// <summary> The MIME content type string. </summary>
    public string? Mime { get; set; }

    /// <summary> Extended properties and textual descriptions extracted from sidecar files or headers. </summary>
    public string? Metadata { get; set; }

    /// <summary> Binary thumbnail payload. Empty or null if thumbnail rendering has not been generated. </summary>
    public byte[]? TinyData { get; set; }

    /// <summary> Native width structural footprint of the media element (pixels). </summary>
    public int? TinyWidth { get; set; }

    /// <summary> Native height structural footprint of the media element (pixels). </summary>
    public int? TinyHeight { get; set; }

    /// <summary> Clip duration value optimized for cached video preview look-ups. </summary>
    public decimal? PreviewDuration { get; set; }

    /// <summary> Segment categorization profile for preview playback caching. </summary>
    public byte? PreviewType { get; set; }
}

using ObleVex.Core.Models;
using ObleVex.Core.Models.Responses;

namespace LannoTro.Models;

/// <summary>
/// What the media preview overlay shows for a stored file: the image, the audio/video clip,
/// or the file's metadata.
/// </summary>
public class MediaPreviewContent
{
    /// <summary>
    /// Picks which of the other members are filled in; the members that do not belong to this kind
    /// stay null or empty.
    /// </summary>
    public MediaPreviewKind Kind { get; set; }

    public string FileName { get; set; } = string.Empty;

    /// <summary>Image or clip bytes (Image, Video, Audio).</summary>
    public byte[]? MediaData { get; set; }

    /// <summary>Length of the clip, ready to display (Video, Audio).</summary>
    public string? DurationDisplay { get; set; }

    /// <summary>The stored file (Metadata): size and upload date.</summary>
    public SearchResultItem? Result { get; set; }

    /// <summary>Metadata rows (Metadata); empty when the file has none.</summary>
    public List<MetadataItem> MetadataItems { get; set; } = new();
}

using ObleVex.Core.Enumerations;

namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Encapsulates information extracted from a local file during the selection and upload verification stages.
/// Provides contextual attributes and extended metadata parameters (EXIF, ID3) for semantic queries.
/// </summary>
public class FileMetadata
{
    #region General Properties
    /// <summary> System display name of the localized asset without absolute directory path. </summary>
    public string FileName { get; set; } = string.Empty;

    /// <summary> Lowercased file extension containing the preceding period index (e.g., ".jpg"). </summary>
    public string Extension { get; set; } = string.Empty;

    /// <summary> Recorded localized asset absolute byte size. </summary>
    public long SizeBytes { get; set; }

    /// <summary> Precise timestamp object denoting when the resource was first instantiated on storage media. </summary>
    public DateTime CreationDate { get; set; }

    /// <summary> Precise timestamp object denoting the most recent filesystem alteration or write event. </summary>
    public DateTime LastModified { get; set; }

    /// <summary> Identifies the broad resource parent-family classification count classification. </summary>
    public FileTypeGroup Group { get; set; }

    /// <summary> Absolute OS configuration string mapping the path drop location on the host machine. </summary>
    public string LocalPath { get; set; } = string.Empty;
    #endregion

    #region File Metadata
    /// <summary>
    /// Key-value dictionary storing specific metadata properties (Width, Height, Duration, Bitrate, Latitude, Longitude,
    /// etc) read asynchronously via MetadataService.
    /// </summary>
    public Dictionary<string, object> ExtendedMetadata { get; set; } = [];
    #endregion
}

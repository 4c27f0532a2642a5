namespace ObleVex.Core.Models.Responses;

/// <summary>
/// Represents a deduplicated physical content entity stored in the ObleVex repository.
/// </summary>
public class Content
{
    /// <summary> The unique identifier of the content. </summary>
    public string UniqueId { get; set; } = string.Empty;

    /// <summary> The original name of the file. </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary> The file extension category. </summary>
    public string Extension { get; set; } = string.Empty;

    /// <summary> The total byte size of the file. </summary>
    public long Length { get; set; }

    /// <summary> The upload timestamp of the content. </summary>
    public DateTime DtUpload { get; set; }

    /// <summary> The mathematical checksum used for duplicate detection. </summary>
    public string Checksum { get; set; } = string.Empty;
}

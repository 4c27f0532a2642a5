namespace ObleVex.Core.Models.Responses;

/// <summary>
/// Represents a single key-value pair of metadata extracted from a file.
/// </summary>
public class MetadataItem
{
    /// <summary>Name or descriptive key of the metadata parameter.</summary>
    public string Key { get; set; } = string.Empty;

    /// <summary>Formatted value or data associated with the key.</summary>
    public string Value { get; set; } = string.Empty;
}

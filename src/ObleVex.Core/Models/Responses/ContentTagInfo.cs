namespace ObleVex.Core.Models.Responses;

/// <summary>
/// Represents the relationship between a content entity and a semantic tag within the ObleVex engine.
/// </summary>
public class ContentTagInfo
{
    /// <summary> The unique identifier of the tag. </summary>
    public string? UuidTag { get; set; }

    /// <summary> The display word or semantic label attached to the content. </summary>
    public string? Word { get; set; }

    /// <summary> Flag indicating whether the tag was generated automatically by AI/System prediction. </summary>
    public bool IsAutomatic { get; set; }
}

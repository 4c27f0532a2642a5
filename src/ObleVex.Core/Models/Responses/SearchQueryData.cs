namespace ObleVex.Core.Models.Responses;

/// <summary>
/// Semantic data container holding natural language entities stripped out by NLP parsing services.
/// </summary>
public class SearchQueryData
{
    /// <summary> Key search substring extracted from the user input. </summary>
    public string? NameContains { get; set; }

    /// <summary> Collection of recognized system tag entities (e.g., "photo", "video", "document"). </summary>
    public List<string> Tags { get; set; } = [];

    /// <summary> Resolved upload lower-bound date string (ISO-8601 format). </summary>
    public string? DateFrom { get; set; }

    /// <summary> Resolved upload upper-bound date string (ISO-8601 format). </summary>
    public string? DateTo { get; set; }

    /// <summary> Mapped classification category indexes representing target volume scopes. </summary>
    public List<string> Extensions { get; set; } = [];
}

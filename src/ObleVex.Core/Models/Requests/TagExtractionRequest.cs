namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Represents a request to extract semantic tags from a raw text.
/// </summary>
public class TagExtractionRequest : AuthenticatedRequest
{
    /// <summary> Raw text to extract tags from. </summary>
    public string Text { get; set; } = string.Empty;
}

namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Client request wrapper object framed to conduct a search using raw natural language query strings directives.
/// </summary>
public class SearchQueryExtractionRequest : AuthenticatedRequest
{
    /// <summary> Raw unparsed query text (e.g., "watch videos uploaded today"). </summary>
    public string Text { get; set; } = string.Empty;

    /// <summary> Date context reference benchmark crucial processing relative temporal scopes accurately. </summary>
    public string Today { get; set; } = string.Empty;
}

namespace ObleVex.Core.Models.Responses;

/// <summary>
/// Represents the decomposition outcome of the semantic NLP query request.
/// </summary>
public class ServiceSearchQueryResult : ServiceOperationResult
{
    /// <summary> Data payload bound to the action results. Returns null if the query text remained empty or failed decomposition. </summary>
    public SearchQueryData? Data { get; set; }
}

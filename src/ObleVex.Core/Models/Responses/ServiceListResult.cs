namespace ObleVex.Core.Models.Responses;

/// <summary>
/// Encapsulates the outcome of a service request that returns a collection of typed items.
/// </summary>
/// <typeparam name="T">The model type of the items contained within the response collection.</typeparam>
public class ServiceListResult<T> : ServiceOperationResult
{
    /// <summary>
    /// Gets or sets the payload collection of resulting data items.
    /// </summary>
    public List<T>? Data { get; set; }
}

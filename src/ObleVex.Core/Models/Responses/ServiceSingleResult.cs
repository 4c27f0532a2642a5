namespace ObleVex.Core.Models.Responses;

/// <summary>
/// Extends the standard service operation result to encapsulate a single target payload object.
/// </summary>
/// <typeparam name="T">The type of the resulting data model.</typeparam>
public class ServiceSingleResult<T> : ServiceOperationResult
{
    /// <summary>
    /// Gets or sets the primary discrete data payload instance.
    /// </summary>
    public T? Data { get; set; }
}

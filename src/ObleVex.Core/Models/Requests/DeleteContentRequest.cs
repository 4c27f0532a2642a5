namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Represents the payload request required to soft-delete a content entity from the database/storage engine.
/// </summary>
public class DeleteContentRequest
{
    /// <summary>
    /// The authentication key or session token required to authorize the operation.
    /// </summary>
    public string Keyauth { get; set; } = string.Empty;

    /// <summary>
    /// The unique system identifier (UUID) of the target content to remove.
    /// </summary>
    public string UuidContent { get; set; } = string.Empty;
}

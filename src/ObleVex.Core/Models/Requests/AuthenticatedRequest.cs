namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Encapsulates base properties required for any server request involving an active operational session.
/// </summary>
public abstract class AuthenticatedRequest
{
    /// <summary> Cryptographic session authentication token bound to the active client instance. </summary>
    public required string Keyauth { get; set; }
}

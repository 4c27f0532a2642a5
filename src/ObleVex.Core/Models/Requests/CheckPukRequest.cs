namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Encapsulates the payload required to verify a secondary cryptographic 
/// Personal Unlock Key (PUK) attached to an account profile.
/// </summary>
public class CheckPukRequest : AuthenticatedRequest
{
    /// <summary>
    /// The identification name or credential username of the client account.
    /// </summary>
    public required string Username { get; set; }

    /// <summary>
    /// The secondary security token input by the user to be authenticated or unlocked.
    /// </summary>
    public required string Puk { get; set; }
}

namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Represents the core request payload required to evaluate if a username or email address is already registered to another account.
/// </summary>
public class CheckUsernameRequest : AuthenticatedRequest
{
    /// <summary> The registered email address or username string to verify for uniqueness. </summary>
    public required string Username { get; set; }
}

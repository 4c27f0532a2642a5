namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Represents the core request model required to retrieve description information from the authenticated client profile.
/// </summary>
public class UserRequest : AuthenticatedRequest
{
}

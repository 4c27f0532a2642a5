namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Represents a request to retrieve comprehensive storage capacity details.
/// </summary>
public class SpaceDetailsRequest : AuthenticatedRequest
{ }

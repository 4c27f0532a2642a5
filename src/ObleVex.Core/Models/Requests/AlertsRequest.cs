namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Represents a request to retrieve the alerts of the authenticated user.
/// </summary>
public class AlertsRequest : AuthenticatedRequest
{
}

namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Represents the payload execution frame required to generate a new replacement PUK secret.
/// </summary>
public class PukReissueRequest : AuthenticatedRequest
{
    /// <summary> The ISO language culture format string code mapping where the secure secret SMS must be delivered. </summary>
    public required string SmsLang { get; set; }
}

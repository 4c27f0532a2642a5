namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Represents the target structural payload required to transition an authenticated client isolated across plan boundaries.
/// </summary>
public class ChangePlanRequest : AuthenticatedRequest
{
    /// <summary> The newly selected target level scale mapping to upgrade/downgrade the active context profile. </summary>
    public byte Level { get; set; }
}

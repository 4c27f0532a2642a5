namespace LannoTro.Services;

/// <summary>
/// Logout notifies the server by default. Pass false to skip that call.
/// </summary>
public interface IAuthSessionService
{
    /// <summary>
    /// Logs out of the current session, optionally notifying the server.
    /// </summary>
    Task LogoutAsync(bool notifyServer = true);
}

using CommunityToolkit.Mvvm.Messaging;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Messages;
using ObleVex.Core.Services;

namespace LannoTro.Services;

/// <summary>
/// Ends the user session locally and, when it can, on the server, then returns to Login.
/// </summary>
public class AuthSessionService : IAuthSessionService
{
    private readonly ISessionService _sessionService;
    private readonly INavigationChromeService _navigationChrome;
    private readonly ILoginService _loginService;

    public AuthSessionService(
        ISessionService sessionService,
        INavigationChromeService navigationChrome,
        ILoginService loginService)
    {
        _sessionService = sessionService;
        _navigationChrome = navigationChrome;
        _loginService = loginService;
    }

    /// <summary>
    /// Runs wholly on the main thread, so the Shell checks and the navigation happen on the UI
    /// thread. With notifyServer false, only the local session is cleared.
    /// </summary>
    public async Task LogoutAsync(bool notifyServer = true)
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // Guard: never act while the user is already on Login. Defends against
            // callers that catch an auth error while the user is logging in themselves.
            if (Shell.Current?.CurrentState.Location.OriginalString.Contains("Login") == true)
                return;

            // Read before Clear(), because the server call below still needs this token after the
            // local session is gone.
            var token = _sessionService.UniqueId;

            // Decide first whether the server-side logout will be fired.
            var shouldNotifyServer = notifyServer
                && !string.IsNullOrEmpty(token)
                && token != "00000000-0000-0000-0000-000000000000";

            // Clear local session immediately so nothing further can run with the
            // (about-to-be-invalid) token.
            _sessionService.Clear();
            // Reset together with the session, so no post-login state outlives it.
            _navigationChrome.IsPostLoginPhase = false;

            // Broadcast the local logout to any view model that needs to release
            // resources / persist state before navigating away.
            WeakReferenceMessenger.Default.Send(new UserLoggedOutMessage(true));

            // Send the server-side revocation as fire-and-forget.
            if (shouldNotifyServer)
                _ = RevokeOnServerAsync(token!);

            // Navigate to Login immediately.
            if (Shell.Current != null)
                await Shell.Current.GoToAsync("//Login");
        });
    }

    /// <summary>
    /// Never throws, because every failure is swallowed. The local logout has already finished by
    /// the time this runs, and nothing awaits it.
    /// </summary>
    private async Task RevokeOnServerAsync(string token)
    {
        try
        {
            // Ignore the result intentionally: the server side is best-effort.
            await _loginService.Logout(token);
        }
        catch
        {
            // Best-effort: ignore network errors; the local session is already cleared.
        }
    }
}

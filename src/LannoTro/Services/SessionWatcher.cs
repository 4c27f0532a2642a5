using ObleVex.Core.Models.Responses;
using ObleVex.Core.Services;

namespace LannoTro.Services;

/// <summary>
/// Throttled, passive session check.
///
/// Runs the session check while the user is using a session-managed feature
/// (at most one request every 10 seconds), so a session that was ended
/// elsewhere is noticed even without navigating.
///
/// The logout itself is never performed here: this only classifies the result
/// into an error kind, and the existing ServiceErrorHandler already acts on
/// ErrorKind.AuthenticationRequired the same way it does for every other
/// failed request.
///
/// "Passive" is deliberate: a network or server problem is not treated as a
/// logged-out session, and it stays silent rather than telling the user
/// "Session closed" when the problem is somewhere else.
/// </summary>
public sealed class SessionWatcher : ISessionWatcher
{
    /// <summary>
    /// Lower bound between checks.
    /// </summary>
    private static readonly TimeSpan MinInterval = TimeSpan.FromSeconds(10);

    private readonly ISessionCheckService _checkService;
    private readonly ISessionService _sessionService;
    private readonly INavigationChromeService _navigationChrome;
    private readonly IServiceErrorHandler _errorHandler;

    private int _running;
    private DateTime _lastCheckUtc = DateTime.MinValue;

    public SessionWatcher(
        ISessionCheckService checkService,
        ISessionService sessionService,
        INavigationChromeService navigationChrome,
        IServiceErrorHandler errorHandler)
    {
        _checkService = checkService;
        _sessionService = sessionService;
        _navigationChrome = navigationChrome;
        _errorHandler = errorHandler;
    }

    public async Task CheckAsync()
    {
        // Logged out (or on the login screen): nothing to check.
        if (!_navigationChrome.IsPostLoginPhase)
        {
            return;
        }

        // Read once, before the await, so the comparison after the call can tell whether the
        // session changed in the meantime.
        var token = _sessionService.UniqueId;
        if (string.IsNullOrEmpty(token) || token == "00000000-0000-0000-0000-000000000000")
        {
            return;
        }

        // The first call always passes because the last check starts at DateTime.MinValue.
        if (DateTime.UtcNow - _lastCheckUtc < MinInterval)
        {
            return;
        }

        // Only one check at a time; skip rather than queue up.
        if (Interlocked.Exchange(ref _running, 1) == 1)
        {
            return;
        }

        try
        {
            // Stamped before the await, so a slow, failing or thrown check still opens the
            // 10-second window and a broken endpoint is not retried on every call.
            _lastCheckUtc = DateTime.UtcNow;

            var result = await _checkService.CheckSession(token);

            // Ignore a result that arrived after the user logged out and back in
            // with a different session.
            if (token != _sessionService.UniqueId)
            {
                return;
            }

            // Only an authentication failure warrants logging out. Anything else
            // (network, timeout, server error) is not what "session closed" is about.
            if (result.ErrorKind == ServiceErrorKind.AuthenticationRequired)
            {
                await _errorHandler.HandleTechnicalErrorAsync(result);
            }
        }
        catch (Exception)
        {
            // Never let a passive check surface an error on its own.
        }
        finally
        {
            // Cleared in finally so an exception or the early return cannot leave the flag at 1,
            // which would block every later check.
            Interlocked.Exchange(ref _running, 0);
        }
    }
}

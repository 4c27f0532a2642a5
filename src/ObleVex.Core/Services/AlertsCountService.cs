/*
 * Keeps a flag for whether the signed-in user has unread alerts. RefreshAsync asks the login
 * service for the alert count of the session's UniqueId and raises Changed only when the flag
 * flips.
 */
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Models.Responses;

namespace ObleVex.Core.Services;

/// <summary>
/// Holds whether the signed-in user has unread alerts (User/GetUserAlertsCount),
/// shared by the shell and the tab bar badge.
/// </summary>
public class AlertsCountService : IAlertsCountService
{
    private readonly ILoginService _loginService;
    private readonly ISessionService _sessionService;
    private readonly string _logContext;

    public bool HasAlerts { get; private set; }

    public event Action Changed;

    public AlertsCountService(ILoginService loginService, ISessionService sessionService)
    {
        _logContext = GetType().Name;
        _loginService = loginService;
        _sessionService = sessionService;
    }

    public async Task RefreshAsync()
    {
        Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "RefreshAsync START");
        var result = await _loginService.GetAlertsCount(_sessionService.UniqueId);
        // A failed call returns early and leaves HasAlerts as it was, so a passing error does not
        // clear a badge.
        if (result.IsTechnicalError || result.RetCode != ReturnCode.OPERATION_OK)
        {
            Tracer.Log(LogLevel.Warning, LogCategory.Service, _logContext, $"RefreshAsync failed: {result.ErrorKind} {result.RetCode}");
            return;
        }

        var hasAlerts = result.ReturnedNumericValue > 0;
        // Nothing is raised when the flag is unchanged; for example, a count going from 3 to 5
        // stays true and subscribers are not called.
        if (hasAlerts == HasAlerts)
            return;

        HasAlerts = hasAlerts;
        Changed?.Invoke();
    }
}

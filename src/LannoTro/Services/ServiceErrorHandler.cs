using ObleVex.Core.Models.Responses;
using ObleVex.Core.Languages;

namespace LannoTro.Services;

/// <summary>
/// Converts technical service errors into non-blocking signals: a text snackbar,
/// and a session cleanup when the token is no longer valid.
/// Repeated identical errors within a short window are not shown again, so that
/// e.g. sixteen failed uploads do not stack up sixteen snackbars.
/// </summary>
public class ServiceErrorHandler : IServiceErrorHandler
{
    // Snackbar visibility, in seconds. Centralised instead of spread over every call site.
    private const int WarningSeconds = 6;
    private const int ErrorSeconds = 8;

    /// <summary>
    /// How long to wait before showing the same error again.
    /// </summary>
    private const int RepeatSuppressionSeconds = 3;

    private readonly IAlertService _alertService;
    private readonly IAuthSessionService _authSessionService;

    /// <summary>
    /// Guards _lastKind and _lastShownUtc as one pair, since errors from several requests can
    /// arrive at once and the check and the update must not interleave.
    /// </summary>
    private readonly object _gate = new();
    private ServiceErrorKind _lastKind;
    /// <summary>
    /// MinValue makes the first error always shown, whatever kind _lastKind starts as.
    /// </summary>
    private DateTime _lastShownUtc = DateTime.MinValue;

    public ServiceErrorHandler(IAlertService alertService, IAuthSessionService authSessionService)
    {
        _alertService = alertService;
        _authSessionService = authSessionService;
    }

    /// <summary>
    /// A null result counts as a technical error, so callers can rely on a non-null result once
    /// HandleTechnicalErrorAsync returns false.
    /// </summary>
    public bool IsTechnicalError(ServiceOperationResult result)
        => result is null || result.IsTechnicalError;

    public async Task<bool> HandleTechnicalErrorAsync(ServiceOperationResult result)
    {
        if (!IsTechnicalError(result))
        {
            return false;
        }

        // A null result also reaches this point and is shown through the default branch as
        // Unknown.
        var kind = result?.ErrorKind ?? ServiceErrorKind.Unknown;

        // A canceled request is not a problem: no snackbar, just report it as handled.
        if (kind == ServiceErrorKind.Canceled)
        {
            return true;
        }

        lock (_gate)
        {
            var now = DateTime.UtcNow;

            // The window runs from the last error actually shown, and suppressed calls do not
            // extend it. For example, a Timeout at 0 s is shown, one at 2 s is dropped and one at
            // 3.5 s is shown again. A different kind in between starts a new window.
            if (kind == _lastKind && (now - _lastShownUtc).TotalSeconds < RepeatSuppressionSeconds)
            {
                // Say the problem once; further copies of it stay silent for a moment.
                return true;
            }

            _lastKind = kind;
            _lastShownUtc = now;
        }

        // The snackbars are awaited after leaving the lock, since await is not allowed inside a
        // lock block.
        switch (kind)
        {
            case ServiceErrorKind.Connectivity:
                await _alertService.ShowWarningSnackbar(Language.UI_ErrorNoInternetText, durationSeconds: WarningSeconds);
                break;

            case ServiceErrorKind.Busy:
                await _alertService.ShowWarningSnackbar(Language.UI_TooManyRequestsText, durationSeconds: WarningSeconds);
                break;

            case ServiceErrorKind.Timeout:
                await _alertService.ShowWarningSnackbar(Language.UI_ErrorTimeoutText, durationSeconds: WarningSeconds);
                break;


            case ServiceErrorKind.ServiceUnavailable:
                await _alertService.ShowWarningSnackbar(Language.UI_ErrorServerUnreachableText, durationSeconds: WarningSeconds);
                break;

            case ServiceErrorKind.RequestRejected:
                await _alertService.ShowErrorSnackbar(Language.UI_ErrorServerText, durationSeconds: ErrorSeconds);
                break;

            case ServiceErrorKind.InvalidResponse:
                await _alertService.ShowErrorSnackbar(Language.UI_ErrorInvalidResponseText, durationSeconds: ErrorSeconds);
                break;

            case ServiceErrorKind.AuthenticationRequired:
                // Session invalid: clear it and tell the user why.
                await _authSessionService.LogoutAsync(false);
                await _alertService.ShowWarningSnackbar(GetSessionEndText(result?.RetCodeConstant), durationSeconds: WarningSeconds);
                break;

            default:
                await _alertService.ShowErrorSnackbar(Language.UI_ErrorUnexpectedText, durationSeconds: ErrorSeconds);
                break;
        }

        return true;
    }

    /// <summary>
    /// Any other or missing code falls back to the expired-session text.
    /// </summary>
    private static string GetSessionEndText(string? constant) => constant switch
    {
        "SESSION_REPLACED" => Language.UI_SessionReplacedText,
        "SESSION_REVOKED" => Language.UI_SessionRevokedText,
        "ACCOUNT_SUSPENDED" => Language.UI_AccountSuspendedText,
        _ => Language.UI_SessionExpiredText
    };
}

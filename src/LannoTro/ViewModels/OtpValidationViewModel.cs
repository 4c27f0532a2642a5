/*
 * Drives the screen where a one-time code received by SMS is entered and checked, for several
 * flows told apart by the session's NavigationCaller value, which is copied into Caller.
 * InitializeForActivation resets the state and starts a one-second countdown and, where supported,
 * a background SMS listener that can fill in the code and submit it. Verification sends the code
 * through ILoginService.ValOtp, then updates session fields, shows a snackbar and navigates
 * according to the return code and Caller. SMSRequest asks ReqOtp for a new code up to a fixed
 * limit, and Abandon undoes the pending operation with a further ReqOtp call before leaving.
 * IsBusy is set by all three commands, and LostPhone and the SMS listener check it before acting.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Languages;
using ObleVex.Core.Models.Responses;
using ObleVex.Core.Services;
using LannoTro.Services;

namespace LannoTro.ViewModels;

public partial class OtpValidationViewModel : ObservableObject
{
    private const string LogCtx = nameof(OtpValidationViewModel);
    /// <summary>
    /// Upper bound for RequestCount. Resend is offered and allowed only while RequestCount is below
    /// it, so starting at 1 and rising by one per successful resend, at most three resends are
    /// possible in one activation.
    /// </summary>
    private const int MaxRequests = 4;
    /// <summary>
    /// Starting value of SecondsRemaining for each countdown run.
    /// </summary>
    private const int CountdownSeconds = 60;

    private readonly ILoginService _loginService;
    private readonly ISessionService _sessionService;
    private readonly IAlertService _alertService;
    private readonly IServiceErrorHandler _errorHandler;
    private readonly IAuthSessionService _authSessionService;

    /// <summary>
    /// IsPostLoginPhase is set to true only when a successful verification lands on Home, and is
    /// set back to false on the paths that return to Login.
    /// </summary>
    private readonly INavigationChromeService _navigationChrome;

    private const bool AutoSubmitAfterSmsRead = true;

    private readonly ISmsOtpReaderService _smsReader;
    /// <summary>
    /// Cancellation source of the one running SMS listener, or null when none is running;
    /// StartSmsListening replaces it and StopSmsListening clears it.
    /// </summary>
    private CancellationTokenSource? _smsListenCts;

    public OtpValidationViewModel(
        ILoginService loginService,
        ISessionService sessionService,
        IAlertService alertService,
        IServiceErrorHandler errorHandler,
        IAuthSessionService authSessionService,
        INavigationChromeService navigationChrome,
        ISmsOtpReaderService smsReader)
    {
        _loginService = loginService;
        _sessionService = sessionService;
        _alertService = alertService;
        _errorHandler = errorHandler;
        _authSessionService = authSessionService;
        _navigationChrome = navigationChrome;
        _smsReader = smsReader;
        Tracer.Log(LogLevel.Trace, LogCategory.Presentation, LogCtx, "Ctor");
    }

    /// <summary>
    /// Copied from the session's NavigationCaller on activation; every branch in Verification,
    /// SMSRequest and Abandon depends on this value.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsLostPhoneLinkVisible))]
    public partial string Caller { get; set; } = string.Empty;

    /// <summary>
    /// Only "LP" and "VP" show the lost-phone link.
    /// </summary>
    public bool IsLostPhoneLinkVisible => Caller is "LP" or "VP";

    /// <summary>
    /// Raised before each navigation so the view can dismiss the keyboard; NavigateAsync waits 150
    /// ms after raising it.
    /// </summary>
    public event Action? RequestUnfocusKeyboard;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsFormValid))]
    [NotifyPropertyChangedFor(nameof(IsOtpCodeValid))]
    public partial string Otp { get; set; } = string.Empty;

    /// <summary>
    /// Drives both the countdown and the resend visibility, so the resend option is hidden while a
    /// countdown runs.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsCountdownVisible))]
    [NotifyPropertyChangedFor(nameof(IsResendVisible))]
    public partial bool IsTimerRunning { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CountdownLabelText))]
    public partial int SecondsRemaining { get; set; }

    /// <summary>
    /// Formats the localized label with SecondsRemaining as its argument; it is re-raised on every
    /// tick.
    /// </summary>
    public string CountdownLabelText => string.Format(Language.UI_OTPValidationCountdownLabelText, SecondsRemaining);

    [ObservableProperty]
    public partial bool IsBusy { get; set; }

    /// <summary>
    /// Counts the codes requested in this activation, the first one included; it is sent to ReqOtp
    /// and compared against MaxRequests.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsResendVisible))]
    public partial short RequestCount { get; set; } = 1;

    public bool IsCountdownVisible => IsTimerRunning;
    /// <summary>
    /// Example: with RequestCount at 3 and no countdown running, resend is visible; at 4 it stays
    /// hidden even after the timer ends.
    /// </summary>
    public bool IsResendVisible => !IsTimerRunning && RequestCount < MaxRequests;

    /// <summary>
    /// Accepts exactly eight ASCII letters or digits: "AB12CD34" passes, while "AB12CD3" and
    /// "AB12-D34" fail. The length is checked before the regex runs, so input of the wrong length
    /// never reaches it.
    /// </summary>
    public bool IsOtpCodeValid => !string.IsNullOrWhiteSpace(Otp) && Otp.Length == 8 && System.Text.RegularExpressions.Regex.IsMatch(Otp, "^[a-zA-Z0-9]+$");
    public bool IsFormValid => IsOtpCodeValid;

    /// <summary>
    /// Call on each activation of the page. The countdown is stopped before it is started because
    /// StartCountdown returns early while IsTimerRunning is true, so a timer left over from an
    /// earlier visit would otherwise keep its remaining seconds.
    /// </summary>
    public void InitializeForActivation()
    {
        Caller = _sessionService.NavigationCaller;
        Otp = string.Empty;
        RequestCount = 1;
        IsBusy = false;
        StopCountdown();
        StartCountdown();
        StartSmsListening();
    }

    /// <summary>
    /// Raises the unfocus callback, waits 150 ms, then hands the route to Shell. Routes starting
    /// with "//" are absolute Shell routes; the others are pushed relative to the current page.
    /// </summary>
    private static async Task NavigateAsync(string route, Action? requestUnfocus)
    {
        requestUnfocus?.Invoke();
        await Task.Delay(150);
        await Shell.Current.GoToAsync(route);
    }

    private Task NavigateAsync(string route) => NavigateAsync(route, RequestUnfocusKeyboard);

    /// <summary>
    /// Exposed as VerificationCommand, which ListenForSmsAsync also uses for auto-submit. Returns
    /// at once when the code is not valid.
    /// </summary>
    [RelayCommand]
    private async Task Verification()
    {
        if (!IsFormValid)
            return;

        IsBusy = true;
        // Set on every path that navigates away, so the finally block leaves IsBusy true during
        // the page transition; InitializeForActivation clears it on the next visit.
        var keepBusyForNavigation = false;
        try
        {
            // Maps Caller to the single-letter code passed to ValOtp. For example, "CP" and "FP"
            // both become "P", "LH" and "VH" both become "H", and any other value, including an
            // empty one, becomes "U".
            var validationCaller = Caller switch
            {
                "LP" => "L",
                "RP" => "R",
                "CP" => "P",
                "FP" => "P",
                "VP" => "V",
                "CM" => "M",
                "CN" => "N",
                "KP" => "K",
                "LH" => "H",
                "VH" => "H",
                _ => "U"
            };

            var result = await _loginService.ValOtp(
                "00000000-0000-0000-0000-000000000000",
                _sessionService.UniqueId,
                Otp,
                validationCaller
            );

            // A true result means the handler has already dealt with a technical failure, so
            // nothing else is shown.
            if (await _errorHandler.HandleTechnicalErrorAsync(result))
                return;

            // Checked before the switch, so SMS_FAILURE never reaches the return-code cases.
            if (result.RetCode == ReturnCode.SMS_FAILURE)
            {
                await _alertService.ShowWarningSnackbar(Language.DATABASE_SMS_ERROR);
                return;
            }

            switch (result.RetCode)
            {
                case ReturnCode.OPERATION_OK:
                // Return code 2 is accepted only for "KP"; for any other Caller it is shown as an
                // unexpected error. For "KP" it leads to the not-sent warning further down instead
                // of the success message.
                case 2:
                    if (result.RetCode == 2 && Caller != "KP")
                    {
                        await _alertService.ShowErrorSnackbar(Language.UI_ErrorUnexpectedText);
                        return;
                    }

                    var user = result.Data;

                    if (user is not null)
                    {
                        // Clearing NavigationCaller here means a later visit to this page does not
                        // inherit this flow.
                        _sessionService.NavigationCaller = string.Empty;

                        _sessionService.Creation = user.Creation;
                        // Keeps the first two characters of the culture code, so "it-IT" gives
                        // "it"; a null code falls back to "en".
                        _sessionService.SmsLang = (user.CultureCode ?? "en")[..2];
                        _sessionService.CouponCode = user.CouponCode;

                        // Level is overwritten only when the response carries one.
                        if (user.Level is byte level)
                            _sessionService.Level = level;

                        // "LH" and "VH" reset the session identity and return to Login. The
                        // success message shows today's date plus 30 days in short date format and
                        // passes 12 as its last argument.
                        if (Caller is "LH" or "VH")
                        {
                            _sessionService.PendingSmsLang = string.Empty;
                            _sessionService.UniqueId = "00000000-0000-0000-0000-000000000000";
                            _navigationChrome.IsPostLoginPhase = false;
                            keepBusyForNavigation = true;
                            await NavigateAsync("//Login");
                            await _alertService.ShowSuccessSnackbar(string.Format(Language.UI_LostPhonePendingText, DateTime.Now.AddDays(30).ToString("d")), null, null, 12);
                            return;
                        }

                        if (Caller == "KP")
                        {
                            if (result.RetCode == ReturnCode.OPERATION_OK)
                            {
                                await _alertService.ShowSuccessSnackbar(Language.UI_PukReissuedText);
                            }
                            else
                            {
                                await _alertService.ShowWarningSnackbar(Language.UI_PukReissueNotSentText);
                            }
                            keepBusyForNavigation = true;
                            await NavigateAsync("//Profile");
                            return;
                        }

                        // For "RP", a non-empty RecoveryCode is stored in the session and the
                        // RecoveryCode page is pushed. Otherwise, and for "FP", the flow returns
                        // to Login after the success snackbar and a 500 ms pause.
                        if (Caller is "RP" or "FP")
                        {
                            await _alertService.ShowSuccessSnackbar(Language.UI_OtpVerificationSuccesfullyText);
                            await Task.Delay(500);

                            keepBusyForNavigation = true;
                            if (Caller == "RP" && !string.IsNullOrEmpty(user.RecoveryCode))
                            {
                                _sessionService.PendingRecoveryCode = user.RecoveryCode;
                                await NavigateAsync("RecoveryCode");
                                return;
                            }

                            await NavigateAsync("//Login");
                            return;
                        }

                        if (Caller == "VP")
                        {
                            keepBusyForNavigation = true;
                            await NavigateAsync("ForcedResetPassword");
                            return;
                        }

                        // Ends with IAuthSessionService.LogoutAsync rather than NavigateAsync, so
                        // the keyboard callback and the 150 ms delay are repeated by hand here.
                        if (Caller == "CP")
                        {
                            // Password cambiata: serve un nuovo Login.
                            await _alertService.ShowSuccessSnackbar(Language.UI_PasswordChangedLoginAgainText);
                            keepBusyForNavigation = true;
                            RequestUnfocusKeyboard?.Invoke();
                            await Task.Delay(150);
                            await _authSessionService.LogoutAsync(false);
                            return;
                        }

                        if (Caller == "CM")
                        {
                            // Abandon and the -4 branch set this flag back to false.
                            _sessionService.IsIdentityVerifiedForMobileChange = true;
                            keepBusyForNavigation = true;
                            await NavigateAsync("ChangeMobileNumber");
                            return;
                        }

                        if (Caller == "CN")
                        {
                            _sessionService.PendingSmsLang = string.Empty;
                            await _alertService.ShowSuccessSnackbar(Language.UI_ChangeMobileNumberSuccessText);
                            keepBusyForNavigation = true;
                            await NavigateAsync("//Profile");
                            return;
                        }

                        // Any Caller not handled above ends here, in the post-login phase on Home;
                        // only "LP" first adopts the UniqueId returned by the server.
                        if (Caller == "LP" && !string.IsNullOrEmpty(user.UniqueId))
                        {
                            _sessionService.UniqueId = user.UniqueId;
                        }

                        _navigationChrome.IsPostLoginPhase = true;
                        keepBusyForNavigation = true;
                        await NavigateAsync("//Home");
                    }
                    else
                    {
                        Tracer.Log(LogLevel.Important, LogCategory.Authentication, LogCtx, "ValOtp success (RetCode 1) but Data is null");
                        await _alertService.ShowErrorSnackbar(Language.ERROR_SERVICE_CRITICAL);
                    }
                    break;

                // For -5 and, in the same way, -6, the pending SMS language is dropped. "VH"
                // returns to LostPhone as "VP" and "LH" as "LP", and every other Caller goes to
                // Profile.
                case -5:
                    await _alertService.ShowWarningSnackbar(Language.DATABASE_MOBILE_NUMBER_INVALID);
                    _sessionService.PendingSmsLang = string.Empty;
                    keepBusyForNavigation = true;
                    if (Caller is "LH" or "VH")
                    {
                        _sessionService.NavigationCaller = Caller == "VH" ? "VP" : "LP";
                        await NavigateAsync("LostPhone");
                        return;
                    }
                    await NavigateAsync("//Profile");
                    break;

                case -6:
                    await _alertService.ShowWarningSnackbar(Caller switch {
                        "CP" => Language.UI_PasswordChangeRequestExpiredText,
                        "KP" => Language.UI_PukReissueRequestExpiredText,
                        "LH" or "VH" => Language.UI_LostPhoneRequestExpiredText,
                        _ => Language.UI_PhoneChangeRequestExpiredText
                    });
                    _sessionService.PendingSmsLang = string.Empty;
                    keepBusyForNavigation = true;
                    if (Caller is "LH" or "VH")
                    {
                        _sessionService.NavigationCaller = Caller == "VH" ? "VP" : "LP";
                        await NavigateAsync("LostPhone");
                        return;
                    }
                    await NavigateAsync("//Profile");
                    break;

                // Shows the PUK reissue message and returns to Profile, whatever the Caller.
                case -429:
                    await _alertService.ShowWarningSnackbar(Language.UI_PukReissueRecentText);
                    keepBusyForNavigation = true;
                    await NavigateAsync("//Profile");
                    break;

                // Return code -4 ends the attempt for every Caller; the branches differ only in
                // what is undone and where the user lands. "CM" rolls back without resetting
                // UniqueId and revokes the mobile-change flag, while the final fallthrough rolls
                // back with UniqueId reset and returns to Login.
                case -4:
                    await _alertService.ShowErrorSnackbar(Language.UI_OtpTooManyFailedAttemptsText);
                    if (Caller == "CP")
                    {
                        keepBusyForNavigation = true;
                        await NavigateAsync("//Profile");
                        break;
                    }
                    if (Caller is "LH" or "VH")
                    {
                        _sessionService.PendingSmsLang = string.Empty;
                        _sessionService.UniqueId = "00000000-0000-0000-0000-000000000000";
                        _navigationChrome.IsPostLoginPhase = false;
                        keepBusyForNavigation = true;
                        await NavigateAsync("//Login");
                        break;
                    }
                    if (Caller == "KP")
                    {
                        keepBusyForNavigation = true;
                        await NavigateAsync("//Profile");
                        break;
                    }
                    if (Caller == "CM")
                    {
                        await RollbackCurrentOperation(resetUniqueId: false);
                        _sessionService.IsIdentityVerifiedForMobileChange = false;
                        keepBusyForNavigation = true;
                        await NavigateAsync("//Profile");
                        break;
                    }
                    if (Caller == "CN")
                    {
                        _sessionService.PendingSmsLang = string.Empty;
                        keepBusyForNavigation = true;
                        await NavigateAsync("//Profile");
                        break;
                    }
                    await RollbackCurrentOperation();
                    _navigationChrome.IsPostLoginPhase = false;
                    keepBusyForNavigation = true;
                    await NavigateAsync("//Login");
                    break;

                // Codes -1, -2 and -3 keep the user on the page to try again, and the finally
                // block releases IsBusy.
                case -2:
                case -1:
                    await _alertService.ShowWarningSnackbar(Language.UI_OtpCodeNotValidText);
                    break;


                case -3:
                    await _alertService.ShowWarningSnackbar(Language.UI_OtpCodeExpiredText);
                    break;

                default:
                    await _alertService.ShowErrorSnackbar(Language.UI_ErrorUnexpectedText);
                    break;
            }
        }
        finally
        {
            if (!keepBusyForNavigation)
                IsBusy = false;
        }
    }

    /// <summary>
    /// Ignored while a command is running. Stops the countdown before pushing LostPhone.
    /// </summary>
    [RelayCommand]
    private async Task LostPhone()
    {
        if (IsBusy)
            return;

        StopCountdown();

        await NavigateAsync("LostPhone");
    }

    /// <summary>
    /// Exposed as SMSRequestCommand. It guards only on the request count, not on the timer, so it
    /// sends nothing once RequestCount reaches MaxRequests.
    /// </summary>
    [RelayCommand]
    private async Task SMSRequest()
    {
        if (RequestCount >= MaxRequests)
            return;

        IsBusy = true;

        try
        {
            // "CN", "LH" and "VH" use PendingSmsLang; every other Caller uses SmsLang.
            var smsLang = Caller is "CN" or "LH" or "VH"
                ? _sessionService.PendingSmsLang
                : _sessionService.SmsLang;

            // Passes the raw NavigationCaller rather than the one-letter code that Verification
            // derives, and passes RequestCount before it is incremented.
            var result = await _loginService.ReqOtp(
                "00000000-0000-0000-0000-000000000000",
                _sessionService.UniqueId,
                smsLang,
                _sessionService.NavigationCaller,
                RequestCount
            );

            if (await _errorHandler.HandleTechnicalErrorAsync(result))
                return;

            if (result.RetCode == ReturnCode.SMS_FAILURE)
            {
                await _alertService.ShowWarningSnackbar(Language.DATABASE_SMS_ERROR);
                return;
            }

            switch (result.RetCode)
            {
                // A new code restarts the countdown and the listener. If the timer were still
                // running, StartCountdown would return early and leave the old countdown in place.
                case ReturnCode.OPERATION_OK:
                    await _alertService.ShowSuccessSnackbar(Language.UI_OtpNewCodeSentText);
                    RequestCount++;
                    StartCountdown();
                    StartSmsListening();
                    break;

                case 0:
                case -2:
                case -1:
                    IsTimerRunning = false;
                    await _alertService.ShowErrorSnackbar(Language.UI_UserNotFoundText);
                    break;

                // For the listed Callers, an expired request ends the flow with a message specific
                // to that Caller. For other Callers, IsTimerRunning is cleared so resend can show
                // again while the count allows.
                case -3:
                    if (Caller is "CN" or "CP" or "KP" or "LH" or "VH")
                    {
                        await _alertService.ShowWarningSnackbar(Caller switch {
                            "CP" => Language.UI_PasswordChangeRequestExpiredText,
                            "KP" => Language.UI_PukReissueRequestExpiredText,
                            "LH" or "VH" => Language.UI_LostPhoneRequestExpiredText,
                            _ => Language.UI_PhoneChangeRequestExpiredText
                        });
                        _sessionService.PendingSmsLang = string.Empty;
                        if (Caller is "LH" or "VH")
                        {
                            _sessionService.NavigationCaller = Caller == "VH" ? "VP" : "LP";
                            await NavigateAsync("LostPhone");
                            break;
                        }
                        await NavigateAsync("//Profile");
                        break;
                    }
                    IsTimerRunning = false;
                    await _alertService.ShowWarningSnackbar(Language.UI_OtpCodeExpiredText);
                    break;

                // Unlike the -4 branch in Verification, nothing is rolled back here.
                case -4:
                    await _alertService.ShowErrorSnackbar(Language.UI_OtpTooManyRequestsText);
                    if (Caller == "CN" || Caller == "CP" || Caller == "KP")
                    {
                        _sessionService.PendingSmsLang = string.Empty;
                        await NavigateAsync("//Profile");
                    }
                    else if (Caller is "LH" or "VH")
                    {
                        _sessionService.PendingSmsLang = string.Empty;
                        _sessionService.UniqueId = "00000000-0000-0000-0000-000000000000";
                        _navigationChrome.IsPostLoginPhase = false;
                        await NavigateAsync("//Login");
                    }
                    else
                    {
                        await NavigateAsync("//Login");
                    }
                    break;

                default:
                    await _alertService.ShowErrorSnackbar(Language.UI_ErrorUnexpectedText);
                    break;
            }
        }
        finally
        {
            // Unlike in Verification, IsBusy is always cleared here, even after navigating away.
            IsBusy = false;
        }
    }

    /// <summary>
    /// Every branch calls RollbackCurrentOperation before navigating; the branches differ in
    /// whether UniqueId is reset, which extra session fields are cleared, and where the user lands.
    /// </summary>
    [RelayCommand]
    private async Task Abandon()
    {
        IsBusy = true;

        try
        {
            if (Caller == "CP")
            {
                await RollbackCurrentOperation(resetUniqueId: false);
                await NavigateAsync("//Profile");
                return;
            }

            if (Caller == "KP")
            {
                await RollbackCurrentOperation(resetUniqueId: false);
                await NavigateAsync("//Profile");
                return;
            }

            if (Caller == "CM")
            {
                await RollbackCurrentOperation(resetUniqueId: false);
                _sessionService.IsIdentityVerifiedForMobileChange = false;
                await NavigateAsync("//Profile");
                return;
            }

            if (Caller == "CN")
            {
                await RollbackCurrentOperation(resetUniqueId: false);
                _sessionService.PendingSmsLang = string.Empty;
                await NavigateAsync("//Profile");
                return;
            }

            if (Caller is "LH" or "VH")
            {
                await RollbackCurrentOperation(resetUniqueId: true);
                _sessionService.PendingSmsLang = string.Empty;
                _navigationChrome.IsPostLoginPhase = false;
                await NavigateAsync("//Login");
                return;
            }

            if (Caller is "RP" or "LP" or "VP")
            {
                await RollbackCurrentOperation(resetUniqueId: true);
                _navigationChrome.IsPostLoginPhase = false;
                await NavigateAsync("//Login");
                return;
            }

            // Any Caller not listed above, including an empty one, is rolled back with UniqueId
            // reset and sent to Home.
            await RollbackCurrentOperation(resetUniqueId: true);
            await NavigateAsync("//Home");
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Does nothing while a countdown runs or when RequestCount exceeds MaxRequests. Each start
    /// creates a fresh dispatcher timer after stopping the previous one. Starting from 60, sixty
    /// ticks bring the value to 0 and the sixty-first tick stops the timer, so a run lasts about 61
    /// seconds.
    /// </summary>
    private void StartCountdown()
    {
        if (IsTimerRunning)
            return;

        if (RequestCount > MaxRequests)
            return;

        SecondsRemaining = CountdownSeconds;
        IsTimerRunning = true;
        _countdownTimer?.Stop();
        _countdownTimer = Application.Current!.Dispatcher.CreateTimer();
        _countdownTimer.Interval = TimeSpan.FromSeconds(1);
        _countdownTimer.Tick += (s, e) =>
        {
            if (SecondsRemaining > 0)
            {
                SecondsRemaining--;
            }
            else
            {
                _countdownTimer!.Stop();
                IsTimerRunning = false;
            }
        };
        _countdownTimer.Start();
    }

    /// <summary>
    /// Also clears IsTimerRunning, so the countdown and resend visibility follow at once.
    /// </summary>
    public void StopCountdown()
    {
        _countdownTimer?.Stop();
        IsTimerRunning = false;
    }

    private Microsoft.Maui.Dispatching.IDispatcherTimer? _countdownTimer;

    /// <summary>
    /// Issues a further ReqOtp for the current flow with 6 in the request-count position, always
    /// using SmsLang, and ignores the result. With resetUniqueId, the session's UniqueId is then
    /// overwritten with the same fixed identifier this class passes as the first argument.
    /// </summary>
    private async Task RollbackCurrentOperation(bool resetUniqueId = true)
    {
        await _loginService.ReqOtp(
            "00000000-0000-0000-0000-000000000000",
            _sessionService.UniqueId,
            _sessionService.SmsLang,
            _sessionService.NavigationCaller,
            6);

        if (resetUniqueId)
            _sessionService.UniqueId = "00000000-0000-0000-0000-000000000000";
    }

    /// <summary>
    /// Skipped where the reader is not supported. Any previous listener is cancelled first, so at
    /// most one waits at a time; the task is not awaited and catches its own exceptions.
    /// </summary>
    private void StartSmsListening()
    {
        if (!_smsReader.IsSupported)
            return;

        StopSmsListening();
        var cts = new CancellationTokenSource();
        _smsListenCts = cts;
        _ = ListenForSmsAsync(cts.Token);
    }

    /// <summary>
    /// Moves the field to null before cancelling, so a second call finds nothing and the same
    /// source is never disposed twice.
    /// </summary>
    public void StopSmsListening()
    {
        var cts = _smsListenCts;
        _smsListenCts = null;
        if (cts is null) return;
        try { cts.Cancel(); } finally { cts.Dispose(); }
    }

    /// <summary>
    /// Waits for one SMS, extracts a code and, on the main thread, fills Otp and auto-submits. The
    /// result is dropped if listening was cancelled, either after the wait or on the main thread,
    /// or if a command is running.
    /// </summary>
    private async Task ListenForSmsAsync(CancellationToken ct)
    {
        try
        {
            var sms = await _smsReader.WaitForSmsAsync(ct);
            if (ct.IsCancellationRequested || string.IsNullOrEmpty(sms))
                return;

            var code = ExtractOtp(sms);
            if (code is null)
            {
                Tracer.Log(LogLevel.DevOnly, LogCategory.Presentation, LogCtx, "SMS letto ma nessun codice OTP riconosciuto");
                return;
            }

            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                if (ct.IsCancellationRequested || IsBusy) return;
                Otp = code;
                // After a 400 ms pause, submission goes ahead only if nothing was cancelled, no
                // command has started and Otp still equals the extracted code, so a user edit made
                // in that window stops it.
                if (VerificationCommand.CanExecute(null))
                {
                    await Task.Delay(400);
                    if (!ct.IsCancellationRequested && !IsBusy && Otp == code)
                    {
                        await VerificationCommand.ExecuteAsync(null);
                    }
                }
            });
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            // Cancellation is expected when StopSmsListening runs and is swallowed; any other
            // failure is only logged, since no caller awaits this task.
            Tracer.Log(LogLevel.Important, LogCategory.Presentation, LogCtx, $"Lettura SMS FAILED: {ex.GetType().Name}: {ex.Message}");
        }
    }

    // Cerca nel testo una sequenza isolata di esattamente 8 caratteri alfanumerici
    // che contenga almeno una cifra.
    private static readonly System.Text.RegularExpressions.Regex OtpInSmsRegex = new(
        @"(?<![A-Za-z0-9])(?=[A-Za-z0-9]*\d)[A-Za-z0-9]{8}(?![A-Za-z0-9])",
        System.Text.RegularExpressions.RegexOptions.Compiled);

    /// <summary>
    /// Returns the first match or null. For example, "Your code 4KQ9ZT21 expires" gives "4KQ9ZT21",
    /// while "ABCDEFGH" (no digit) or a run of nine letters and digits gives null.
    /// </summary>
    private static string? ExtractOtp(string message)
    {
        var match = OtpInSmsRegex.Match(message);
        return match.Success ? match.Value : null;
    }
}

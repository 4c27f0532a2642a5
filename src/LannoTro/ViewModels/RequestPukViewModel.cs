using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObleVex.Core.Services;
using ObleVex.Core.Models.Responses;
using LannoTro.Services;
using AppLanguage = ObleVex.Core.Languages.Language;

namespace LannoTro.ViewModels;

/// <summary>
/// ViewModel for the Request PUK confirmation page.
/// Displays a password confirmation form and, upon success, requests a PUK reissue.
/// </summary>
public partial class RequestPukViewModel : ObservableObject, IDefaultActionViewModel
{
    private readonly ILoginService _loginService;
    private readonly ISessionService _sessionService;
    private readonly IAlertService _alertService;
    private readonly IServiceErrorHandler _errorHandler;

    /// <summary>
    /// At most one lockout timer exists at a time. It is stopped before being replaced, and also by
    /// ResetForm.
    /// </summary>
    private IDispatcherTimer? _lockoutTimer;

    [ObservableProperty]
    private bool isBusy;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsFormValid))]
    [NotifyPropertyChangedFor(nameof(IsLockoutInactive))]
    [NotifyCanExecuteChangedFor(nameof(PrimaryActionCommand))]
    private bool isLockoutActive;

    /// <summary>
    /// Inverse of IsLockoutActive.
    /// </summary>
    public bool IsLockoutInactive => !IsLockoutActive;

    [ObservableProperty]
    private string lockoutTimerDisplay = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsFormValid))]
    [NotifyCanExecuteChangedFor(nameof(PrimaryActionCommand))]
    private string currentPassword = string.Empty;

    /// <summary>
    /// Gets the text to display on the primary action button.
    /// </summary>
    public string PrimaryButtonText => AppLanguage.UI_SubmitText;

    /// <summary>
    /// Gets a value indicating whether the form is valid for submission.
    /// </summary>
    public bool IsFormValid => !string.IsNullOrEmpty(CurrentPassword) && !IsLockoutActive;

    /// <summary>
    /// Initializes a new instance of the <see cref="RequestPukViewModel"/> class.
    /// </summary>
    public RequestPukViewModel(IServiceErrorHandler errorHandler, ILoginService loginService, ISessionService sessionService, IAlertService alertService)
    {
        _errorHandler = errorHandler;
        _loginService = loginService;
        _sessionService = sessionService;
        _alertService = alertService;

        // Caller tag for this flow. It is set again before OTP navigation and cleared by Abandon.
        _sessionService.NavigationCaller = "KP";
    }

    /// <summary>
    /// Prepares the view model to load when the page appears.
    /// </summary>
    public void PrepareOnAppearing()
    {
    }

    /// <summary>
    /// Resets the form to its initial state.
    /// </summary>
    public void ResetForm()
    {
        // The timer is stopped first, so no later tick changes the lockout state cleared here.
        _lockoutTimer?.Stop();
        IsLockoutActive      = false;
        LockoutTimerDisplay  = string.Empty;
        CurrentPassword      = string.Empty;
    }

    [RelayCommand(CanExecute = nameof(CanExecutePrimaryAction))]
    private async Task PrimaryAction() => await RequestPuk();

    private bool CanExecutePrimaryAction() => IsFormValid;

    /// <summary>
    /// Checks the password with code "CK",
    /// then issues a PUK reissue SMS on success. Handles all error sub-cases.
    /// </summary>
    private async Task RequestPuk()
    {
        // Validity is checked again inside the method, not only through CanExecute.
        if (!IsFormValid)
        {
            await _alertService.ShowErrorSnackbar(AppLanguage.UI_InvalidInputText);
            return;
        }

        // A second call while one is still running returns at once.
        if (IsBusy) return;

        IsBusy = true;

        try
        {
            // Step 1 — validate password
            ServiceOperationResult checkResult = await _loginService.CheckPasswordValidity(
                _sessionService.UniqueId, CurrentPassword, "CK");

            if (await _errorHandler.HandleTechnicalErrorAsync(checkResult)) return;

            switch (checkResult.RetCode)
            {
                case ReturnCode.INVALID_PASSWORD:
                    CurrentPassword = string.Empty;
                    await _alertService.ShowWarningSnackbar(AppLanguage.UI_InvalidPasswordText);
                    return;

                case ReturnCode.ACCOUNT_LOCKED:
                    CurrentPassword = string.Empty;
                    // The value is treated as seconds. Null becomes 0 and is raised to 1, so the
                    // timer always starts and later clears the lock. Fractions are truncated, so
                    // 90.7 becomes 90.
                    StartLockoutTimer(Math.Max(1, (int)Convert.ToDouble(checkResult.ReturnedNumericValue ?? 0)));
                    return;

                // A blocked PUK sends the user to Profile and clears the form.
                case ReturnCode.PUK_BLOCKED:
                    await _alertService.ShowErrorSnackbar(AppLanguage.UI_AccountLockedText);
                    if (Shell.Current is not null)
                        await Shell.Current.GoToAsync("//Profile");
                    ResetForm();
                    return;

                case ReturnCode.OPERATION_OK:
                    // Password validated — now issue the PUK reissue SMS
                    ServiceOperationResult result = await _loginService.RequestPukReissue(
                        _sessionService.UniqueId, _sessionService.SmsLang);

                    if (await _errorHandler.HandleTechnicalErrorAsync(result)) return;
                    switch (result.RetCode)
                    {
                        case ReturnCode.PUK_SENDING_TOO_SOON:
                            // A positive value is a wait in seconds, shown as the short date when
                            // it ends; for example, 172800 s gives the date two days ahead. Zero
                            // or less shows the generic message.
                            double cooldownSecs = Convert.ToDouble(result.ReturnedNumericValue ?? 0);
                            string cooldownMsg = cooldownSecs > 0
                                ? string.Format(AppLanguage.UI_PukReissueTooSoonText, DateTime.Now.AddSeconds(cooldownSecs).ToString("d"))
                                : AppLanguage.UI_PukReissueRecentText;
                            await _alertService.ShowWarningSnackbar(cooldownMsg);
                            if (Shell.Current is not null)
                                await Shell.Current.GoToAsync("//Profile");
                            ResetForm();
                            break;

                        case ReturnCode.OPERATION_OK:
                            _sessionService.NavigationCaller = "KP";
                            if (Shell.Current is not null)
                                await Shell.Current.GoToAsync("///OtpValidation");
                            ResetForm();
                            break;

                        // The user stays on the page with the password kept, so the request can be
                        // submitted again.
                        case ReturnCode.SMS_FAILURE:
                            await _alertService.ShowWarningSnackbar(AppLanguage.DATABASE_SMS_ERROR);
                            break;

                        default:
                            await _alertService.ShowErrorSnackbar(AppLanguage.UI_ErrorUnexpectedText);
                            if (Shell.Current is not null)
                                await Shell.Current.GoToAsync("//Profile");
                            ResetForm();
                            break;
                    }
                    break;

                // Any other check code clears the password but keeps the user on this page.
                default:
                    CurrentPassword = string.Empty;
                    await _alertService.ShowErrorSnackbar(AppLanguage.UI_ErrorUnexpectedText);
                    break;
            }
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Locks the form for the specified number of seconds and updates the display label each second.
    /// When the countdown reaches zero the form is re-enabled automatically.
    /// </summary>
    private void StartLockoutTimer(int seconds)
    {
        // Set before the timer exists, so the form and command are disabled at once. Any earlier
        // timer is stopped so that two never count down together.
        IsLockoutActive = true;
        _lockoutTimer?.Stop();

        _lockoutTimer = Application.Current!.Dispatcher.CreateTimer();
        _lockoutTimer.Interval = TimeSpan.FromSeconds(1);

        // The first tick comes one second after start. With 3 seconds, the label shows 00:03,
        // 00:02 and 00:01, and the lock clears on the third tick.
        int remaining = seconds;
        UpdateLockoutTimerDisplay(remaining);

        _lockoutTimer.Tick += (_, _) =>
        {
            if (--remaining <= 0)
            {
                _lockoutTimer!.Stop();
                IsLockoutActive     = false;
                LockoutTimerDisplay = string.Empty;
            }
            else
            {
                UpdateLockoutTimerDisplay(remaining);
            }
        };

        _lockoutTimer.Start();
    }

    /// <summary>
    /// Formats and updates the lockout countdown label.
    /// Uses HH:MM:SS when the remaining time exceeds one hour, MM:SS otherwise.
    /// </summary>
    private void UpdateLockoutTimerDisplay(int remainingSeconds)
    {
        // Hours are total hours and do not wrap at a day. For example, 3725 s shows "01:02:05",
        // 90000 s shows "25:00:00", and 125 s shows "02:05".
        TimeSpan ts = TimeSpan.FromSeconds(remainingSeconds);
        LockoutTimerDisplay = ts.TotalHours >= 1
            ? $"{(int)ts.TotalHours:D2}:{ts.Minutes:D2}:{ts.Seconds:D2}"
            : $"{ts.Minutes:D2}:{ts.Seconds:D2}";
    }

    [RelayCommand]
    public async Task Abandon()
    {
        // Clears the caller tag before leaving, so no later page sees this flow's tag.
        _sessionService.NavigationCaller = string.Empty;
        if (Shell.Current is not null)
            await Shell.Current.GoToAsync("//Profile");
        ResetForm();
    }

    public ICommand DefaultActionCommand => PrimaryActionCommand;
}

/*
 * Drives a password change form: the user types the current password and a new password twice, and
 * submitting asks the login service to check the current password and, if it is accepted, to
 * change it. Observable properties re-raise IsFormValid and requery the primary command, so the
 * submit button follows the form state. An account-locked reply starts a one-second dispatcher
 * countdown that disables the form until it expires. Edits to either new-password field restart an
 * 800 ms debounce that warns about a mismatch. ResetForm clears all of this and runs after every
 * navigation away.
 */
using System.Text.RegularExpressions;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObleVex.Core.Languages;
using ObleVex.Core.Models.Responses;
using ObleVex.Core.Services;
using LannoTro.Services;

namespace LannoTro.ViewModels;

public partial class ChangePasswordViewModel : ObservableObject, IDefaultActionViewModel
{
    private readonly ILoginService _loginService;
    private readonly ISessionService _sessionService;
    private readonly IAlertService _alertService;
    private readonly IServiceErrorHandler _errorHandler;

    // --- CONTRÔLE DES OPÉRATIONS ---
    private CancellationTokenSource? _comparisonCts;
    /// <summary>
    /// Holds the running lockout countdown so a new lockout or ResetForm can stop it.
    /// </summary>
    private IDispatcherTimer? _lockoutTimer;

    public ChangePasswordViewModel(IServiceErrorHandler errorHandler, ILoginService loginService,
        ISessionService sessionService, IAlertService alertService)
    {
        _errorHandler = errorHandler;
        _loginService = loginService;
        _sessionService = sessionService;
        _alertService = alertService;
        // The same "CP" tag is passed to CheckPasswordValidity and set again before the OTP
        // navigation, and Abandon clears it.
        _sessionService.NavigationCaller = "CP";
    }

    // --- ÉTATS DE CHARGEMENT ET VERROUILLAGE ---
    [ObservableProperty] public partial  bool IsBusy { get; set; }
    /// <summary>
    /// Raising IsFormValid and requerying PrimaryActionCommand here is what disables submission
    /// during a lockout without any other code.
    /// </summary>
    [ObservableProperty][NotifyPropertyChangedFor(nameof(IsFormValid))][NotifyPropertyChangedFor(nameof(IsLockoutInactive))][NotifyCanExecuteChangedFor(nameof(PrimaryActionCommand))] public partial  bool IsLockoutActive { get; set; }
    
    public bool IsLockoutInactive => !IsLockoutActive;
    
    [ObservableProperty] public partial  string LockoutTimerDisplay { get; set; } = string.Empty;

    [ObservableProperty][NotifyPropertyChangedFor(nameof(IsFormValid))][NotifyCanExecuteChangedFor(nameof(PrimaryActionCommand))]
    public partial  string CurrentPassword { get; set; } = string.Empty;

    /// <summary>
    /// Besides these notifications, each change also runs OnPasswordChanged, which restarts the
    /// mismatch debounce.
    /// </summary>
    [ObservableProperty][NotifyPropertyChangedFor(nameof(IsFormValid))][NotifyPropertyChangedFor(nameof(IsPasswordLocalValid))][NotifyPropertyChangedFor(nameof(IsPasswordMatching))][NotifyCanExecuteChangedFor(nameof(PrimaryActionCommand))]
    public partial  string Password { get; set; } = string.Empty;

    [ObservableProperty][NotifyPropertyChangedFor(nameof(IsFormValid))][NotifyPropertyChangedFor(nameof(IsConfirmationPasswordLocalValid))][NotifyPropertyChangedFor(nameof(IsPasswordMatching))][NotifyCanExecuteChangedFor(nameof(PrimaryActionCommand))]
    public partial  string ConfirmationPassword { get; set; } = string.Empty;

    public string PrimaryButtonText => Language.UI_SubmitText;

    // --- RÈGLES DE VALIDATION ---
    public bool IsPasswordLocalValid => !string.IsNullOrWhiteSpace(Password) && Password.Length >= 4 && Password.Length <= 64 && Regex.IsMatch(Password, @"^[a-zA-Z0-9]+$");

    /// <summary>
    /// Same rule as Password: 4 to 64 ASCII letters or digits, so "abc" fails on length and "abc!"
    /// fails the pattern.
    /// </summary>
    public bool IsConfirmationPasswordLocalValid => !string.IsNullOrWhiteSpace(ConfirmationPassword) && ConfirmationPassword.Length >= 4 && ConfirmationPassword.Length <= 64 && Regex.IsMatch(ConfirmationPassword, @"^[a-zA-Z0-9]+$");

    /// <summary>
    /// Ordinal string equality, and two empty fields count as not matching.
    /// </summary>
    public bool IsPasswordMatching => !string.IsNullOrEmpty(Password) && !string.IsNullOrEmpty(ConfirmationPassword) && Password == ConfirmationPassword;

    /// <summary>
    /// The current password only has to be non-empty, because the server checks it.
    /// </summary>
    public bool IsFormValid => !string.IsNullOrEmpty(CurrentPassword) && IsPasswordLocalValid && IsConfirmationPasswordLocalValid && IsPasswordMatching && !IsLockoutActive;

    public ICommand DefaultActionCommand => PrimaryActionCommand;

    // --- MÉTHODES D'ÉTAT ET NAVIGATION ---
    public void PrepareOnAppearing()
    {
        // No pre-fetch resources required for this view
    }

    /// <summary>
    /// The timer is stopped before the flag is cleared so no later tick rewrites the display.
    /// Clearing the fields fires the change hooks, which start a new debounce, so the cancel comes
    /// last to drop that pending comparison.
    /// </summary>
    public void ResetForm()
    {
        _lockoutTimer?.Stop();
        IsLockoutActive = false;
        LockoutTimerDisplay = string.Empty;
        
        CurrentPassword = string.Empty;
        Password = string.Empty;
        ConfirmationPassword = string.Empty;
        _comparisonCts?.Cancel();
    }

    // --- COMMANDE PRINCIPALE ---
    [RelayCommand(CanExecute = nameof(CanExecutePrimaryAction))]
    private async Task PrimaryAction()
    {
        await ChangePassword();
    }

    /// <summary>
    /// Follows IsFormValid, whose notifications requery this through the generated command.
    /// </summary>
    private bool CanExecutePrimaryAction() => IsFormValid;

    private async Task ChangePassword()
    {
        // Validity is checked again because the command can be executed without consulting
        // CanExecute first.
        if (!IsFormValid)
        {
            await _alertService.ShowErrorSnackbar(Language.UI_InvalidInputText);
            return;
        }

        // Prevents overlapping submissions while the service calls are awaited.
        if (IsBusy) return;
        IsBusy = true;

        try
        {
            // Verify current identity password first
            ServiceOperationResult checkResult = await _loginService.CheckPasswordValidity(_sessionService.UniqueId, CurrentPassword, "CP");
            // When the handler reports a technical error it has already dealt with it, and the
            // finally block still clears IsBusy.
            if (await _errorHandler.HandleTechnicalErrorAsync(checkResult)) return;

            switch (checkResult.RetCode)
            {
                case ReturnCode.OPERATION_OK:
                    // Reached only after the current password is accepted, and the new password is
                    // sent with the session's SMS language.
                    ServiceSingleResult<User> result = await _loginService.ChangePassword(_sessionService.UniqueId, Password, _sessionService.SmsLang);
                    if (await _errorHandler.HandleTechnicalErrorAsync(result)) return;

                    switch (result.RetCode)
                    {
                        case ReturnCode.OPERATION_OK: // Passé en phase OTP
                            _sessionService.NavigationCaller = "CP";
                            // If there is no Shell, navigation is skipped but the form is still
                            // reset.
                            if (Shell.Current != null) await Shell.Current.GoToAsync("///OtpValidation");
                            ResetForm();
                            break;
                        case -5: // Mot de passe identique à l'ancien
                            Password = string.Empty;
                            ConfirmationPassword = string.Empty;
                            await _alertService.ShowWarningSnackbar(Language.UI_NewPasswordSameAsCurrentText);
                            break;
                        // All fields are kept, so the user can resubmit without retyping.
                        case ReturnCode.SMS_FAILURE:
                            await _alertService.ShowWarningSnackbar(Language.DATABASE_SMS_ERROR);
                            break;
                        case -7: // Compte de démonstration
                            await _alertService.ShowWarningSnackbar(Language.UI_DemoAccountRestrictedText);
                            if (Shell.Current != null) await Shell.Current.GoToAsync("//Profile");
                            ResetForm();
                            break;
                        case -429: // Limite journalière atteinte
                            await _alertService.ShowWarningSnackbar(Language.UI_PasswordChangeDailyLimitText);
                            if (Shell.Current != null) await Shell.Current.GoToAsync("//Profile");
                            ResetForm();
                            break;
                        default:
                            await _alertService.ShowErrorSnackbar(Language.UI_ErrorUnexpectedText);
                            if (Shell.Current != null) await Shell.Current.GoToAsync("//Profile");
                            ResetForm();
                            break;
                    }
                    break;

                // Only the current password is cleared, so the new password entries survive a
                // typo.
                case ReturnCode.INVALID_PASSWORD: // Mot de passe actuel erroné
                    CurrentPassword = string.Empty;
                    await _alertService.ShowWarningSnackbar(Language.UI_InvalidPasswordText);
                    break;

                case ReturnCode.ACCOUNT_LOCKED: // Lockout tentatives
                    CurrentPassword = string.Empty;
                    // A missing value becomes 0 and is raised to 1 second, and a fractional value
                    // is truncated, so 125.9 gives a 125-second lockout.
                    StartLockoutTimer(Math.Max(1, (int)Convert.ToDouble(checkResult.ReturnedNumericValue.GetValueOrDefault())));
                    break;

                // Unlike a timed lockout, this reply ends the flow and leaves the form.
                case ReturnCode.PUK_BLOCKED:
                    await _alertService.ShowErrorSnackbar(Language.UI_AccountLockedText);
                    if (Shell.Current != null) await Shell.Current.GoToAsync("//Profile");
                    ResetForm();
                    break;

                default:
                    CurrentPassword = string.Empty;
                    await _alertService.ShowErrorSnackbar(Language.UI_ErrorUnexpectedText);
                    break;
            }
        }
        finally
        {
            IsBusy = false;
        }
    }

    // --- CHRONOMÈTRE DE LOCKOUT ---
    private void StartLockoutTimer(int seconds)
    {
        IsLockoutActive = true;
        // Stops any earlier countdown so two timers never decrement the lockout at once.
        _lockoutTimer?.Stop();
        
        _lockoutTimer = Application.Current!.Dispatcher.CreateTimer();
        _lockoutTimer.Interval = TimeSpan.FromSeconds(1);

        // This local is captured by the tick handler and shared across ticks.
        int remaining = seconds;
        // Shows the full duration at once, because the first tick only arrives after one second.
        UpdateLockoutTimerDisplay(remaining);

        _lockoutTimer.Tick += (s, e) =>
        {
            // Pre-decrement: with seconds = 3 the display shows 03, 02, 01, and the third tick
            // ends the lockout.
            if (--remaining <= 0)
            {
                _lockoutTimer.Stop();
                IsLockoutActive = false;
                LockoutTimerDisplay = string.Empty;
            }
            else
            {
                UpdateLockoutTimerDisplay(remaining);
            }
        };
        _lockoutTimer.Start();
    }

    private void UpdateLockoutTimerDisplay(int remainingSeconds)
    {
        TimeSpan time = TimeSpan.FromSeconds(remainingSeconds);
        // TotalHours is used for the hour part, so 3725 s shows "01:02:05" and 90000 s shows
        // "25:00:00", while 125 s shows "02:05".
        LockoutTimerDisplay = time.TotalHours >= 1 
            ? $"{(int)time.TotalHours:D2}:{time.Minutes:D2}:{time.Seconds:D2}" 
            : $"{time.Minutes:D2}:{time.Seconds:D2}";
    }

    // --- COMMANDE ANNULER ---
    [RelayCommand]
    public async Task Abandon()
    {
        // Clears the caller tag before leaving, unlike the success path, which keeps "CP" for OTP
        // validation.
        _sessionService.NavigationCaller = string.Empty;
        if (Shell.Current != null) await Shell.Current.GoToAsync("//Profile");
        ResetForm();
    }

    // --- DÉTECTION DE CORRESPONDANCE EN TEMPS RÉEL ---
    // MVVM Toolkit automatically triggers partial method hooks OnPasswordChanged & OnConfirmationPasswordChanged
    partial void OnPasswordChanged(string value) => HandlePasswordComparisonDebounce(value, ConfirmationPassword);
    /// <summary>
    /// Each hook passes the new value together with the current value of the other field.
    /// </summary>
    partial void OnConfirmationPasswordChanged(string value) => HandlePasswordComparisonDebounce(Password, value);

    private void HandlePasswordComparisonDebounce(string pwd, string confirm)
    {
        // Cancelling the previous token means only the last edit within 800 ms can produce a
        // warning.
        _comparisonCts?.Cancel();
        _comparisonCts = new CancellationTokenSource();
        CancellationToken token = _comparisonCts.Token;

        _ = Task.Run(async () =>
        {
            try
            {
                // A cancelled delay throws OperationCanceledException, which the catch below
                // swallows.
                await Task.Delay(800, token);
                
                // Covers a cancellation that arrives just as the delay completes.
                if (token.IsCancellationRequested) return;

                // pwd and confirm are the values captured when the edit happened, but
                // IsConfirmationPasswordLocalValid reads the live property. For example, "abcd"
                // against "abce" warns, and an empty confirmation never does.
                if (!string.IsNullOrEmpty(confirm) && pwd != confirm && IsConfirmationPasswordLocalValid)
                {
                    // The snackbar is shown from the main thread, because this code runs on a
                    // thread-pool task.
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await _alertService.ShowWarningSnackbar(Language.UI_PasswordComparisonMismatchText);
                    });
                }
            }
            catch (OperationCanceledException) { }
        }, token);
    }
}

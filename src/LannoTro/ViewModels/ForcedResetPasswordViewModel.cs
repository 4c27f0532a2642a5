/*
 * Validates a new password and its confirmation locally, sends the password to the login service
 * together with the session's UniqueId, and on success returns to the login page after clearing
 * the session and the form. The notify attributes on the two inputs keep the four computed
 * validity properties current, and IsFormValid gates the reset command. IsBusy stops a second tap
 * from sending another request while one is still running.
 */
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Languages;
using ObleVex.Core.Models.Responses;
using ObleVex.Core.Services;
using LannoTro.Services;

namespace LannoTro.ViewModels;

/// <summary>
/// New password after the PUK recovery (login asked for the PUK, OTP caller "VP"): the user
/// sets a new password, which User/ResetPassword applies, then logs in again.
/// </summary>
public partial class ForcedResetPasswordViewModel : ObservableObject
{
    private const string LogCtx = nameof(ForcedResetPasswordViewModel);
    private const string EmptyUniqueId = "00000000-0000-0000-0000-000000000000";

    private readonly ILoginService _loginService;
    private readonly ISessionService _sessionService;
    private readonly IAlertService _alertService;
    private readonly IServiceErrorHandler _errorHandler;

    public ForcedResetPasswordViewModel(ILoginService loginService, ISessionService sessionService,
        IAlertService alertService, IServiceErrorHandler errorHandler)
    {
        _loginService = loginService;
        _sessionService = sessionService;
        _alertService = alertService;
        _errorHandler = errorHandler;
    }

    [ObservableProperty] public partial bool IsBusy { get; set; }

    /// <summary>
    /// Each attribute refreshes one derived property. A new derived property that reads Password
    /// needs its own attribute here, or neither the view nor the command will refresh when Password
    /// changes.
    /// </summary>
    [ObservableProperty][NotifyPropertyChangedFor(nameof(IsFormValid))][NotifyPropertyChangedFor(nameof(IsPasswordLocalValid))][NotifyPropertyChangedFor(nameof(IsPasswordMatching))][NotifyCanExecuteChangedFor(nameof(ResetPasswordCommand))]
    public partial string Password { get; set; } = string.Empty;

    [ObservableProperty][NotifyPropertyChangedFor(nameof(IsFormValid))][NotifyPropertyChangedFor(nameof(IsConfirmationPasswordLocalValid))][NotifyPropertyChangedFor(nameof(IsPasswordMatching))][NotifyCanExecuteChangedFor(nameof(ResetPasswordCommand))]
    public partial string ConfirmationPassword { get; set; } = string.Empty;

    /// <summary>
    /// Both inputs follow the same rule: 4 to 64 ASCII letters or digits. For example, "abc" fails
    /// on length, "abcd!" fails the pattern, and "Abcd1234" passes.
    /// </summary>
    public bool IsPasswordLocalValid => !string.IsNullOrWhiteSpace(Password) && Password.Length >= 4 && Password.Length <= 64 && Regex.IsMatch(Password, @"^[a-zA-Z0-9]+$");

    public bool IsConfirmationPasswordLocalValid => !string.IsNullOrWhiteSpace(ConfirmationPassword) && ConfirmationPassword.Length >= 4 && ConfirmationPassword.Length <= 64 && Regex.IsMatch(ConfirmationPassword, @"^[a-zA-Z0-9]+$");

    /// <summary>
    /// This is an ordinal, case-sensitive comparison, so "Abcd" and "abcd" do not match.
    /// </summary>
    public bool IsPasswordMatching => !string.IsNullOrEmpty(Password) && !string.IsNullOrEmpty(ConfirmationPassword) && Password == ConfirmationPassword;

    public bool IsFormValid => IsPasswordLocalValid && IsConfirmationPasswordLocalValid && IsPasswordMatching;

    /// <summary>Each arrival starts from an empty form.</summary>
    public void PrepareOnAppearing()
    {
        // Setting both inputs to empty also fires their notifications, so the reset command goes
        // back to disabled.
        Password = string.Empty;
        ConfirmationPassword = string.Empty;
    }

    [RelayCommand(CanExecute = nameof(IsFormValid))]
    private async Task ResetPassword()
    {
        if (IsBusy) return;
        IsBusy = true;

        try
        {
            var result = await _loginService.ResetPassword(EmptyUniqueId, _sessionService.UniqueId, Password);
            Tracer.Log(LogLevel.Debug, LogCategory.Authentication, LogCtx, $"ResetPassword response. RetCode: {result.RetCode}");

            // The error handler returns true when it has already dealt with a technical failure.
            // The switch below therefore only sees the service's own return codes.
            if (await _errorHandler.HandleTechnicalErrorAsync(result)) return;

            // Both success codes share one block, where the inner test picks a success or a
            // warning snackbar before leaving for login. SMS_FAILURE and any other code keep the
            // user on the form with the typed passwords intact.
            switch (result.RetCode)
            {
                case ReturnCode.OPERATION_OK: // Password set, new PUK sent
                case 2: // Password set, new PUK not sent
                    if (result.RetCode == ReturnCode.OPERATION_OK)
                        await _alertService.ShowSuccessSnackbar(Language.UI_ResetPasswordSuccessText);
                    else
                        await _alertService.ShowWarningSnackbar(Language.UI_ResetPasswordPukNotSentText);
                    await ReturnToLoginAsync();
                    break;
                case ReturnCode.SMS_FAILURE:
                    await _alertService.ShowWarningSnackbar(Language.DATABASE_SMS_ERROR);
                    break;
                default:
                    await _alertService.ShowErrorSnackbar(Language.UI_ErrorUnexpectedText);
                    break;
            }
        }
        finally
        {
            // IsBusy is reset in finally, so an exception or the early return above still
            // re-enables the form.
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task Abandon()
    {
        Tracer.Log(LogLevel.Debug, LogCategory.Authentication, LogCtx, "Password reset abandoned");
        await ReturnToLoginAsync();
    }

    /// <summary>Drops the recovery session and goes back to the login page.</summary>
    private async Task ReturnToLoginAsync()
    {
        // The session identity and the typed passwords are cleared before navigating, so nothing
        // from this recovery remains if the page is reached again.
        _sessionService.UniqueId = EmptyUniqueId;
        _sessionService.NavigationCaller = string.Empty;
        Password = string.Empty;
        ConfirmationPassword = string.Empty;
        if (Shell.Current != null) await Shell.Current.GoToAsync("//Login");
    }
}

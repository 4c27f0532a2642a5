/*
 * Backs an account screen: GetUserInfo fetches the current user's profile from the login service
 * with the session's unique id and copies each field into observable properties, from which
 * PhoneDisplay, the flag switches and IsDataLoaded are computed. Each service result goes first to
 * the error handler, which may take over and end the method; only an OPERATION_OK code updates
 * state, and other codes show an error snackbar. DeleteAccountAsync removes the user and logs out,
 * holding a flag that disables the delete action meanwhile. ResetForm blanks every field and then
 * reloads through the generated command.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObleVex.Core.Languages;
using ObleVex.Core.Models.Responses;
using ObleVex.Core.Services;
using LannoTro.Services;

namespace LannoTro.ViewModels;

public partial class AccountViewModel : ObservableObject
{
    private readonly ILoginService _loginService;
    private readonly ISessionService _sessionService;
    private readonly IAlertService _alertService;
    private readonly IAuthSessionService _authSessionService;
    private readonly IServiceErrorHandler _errorHandler;

    public AccountViewModel(IServiceErrorHandler errorHandler, ILoginService loginService, ISessionService sessionService, IAlertService alertService, IAuthSessionService authSessionService)
    {
        _errorHandler = errorHandler;
        _loginService = loginService;
        _sessionService = sessionService;
        _alertService = alertService;
        _authSessionService = authSessionService;
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDataLoaded))]
    private string uniqueId = string.Empty;

    [ObservableProperty]
    private string username = string.Empty;

    /// <summary>
    /// Fixed placeholder shown in place of the password; it is never read from the user data.
    /// </summary>
    public string PasswordMask => "0000000000";

    [ObservableProperty]
    private string userLanguage = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PhoneDisplay))]
    private string internationalCode = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PhoneDisplay))]
    private string mobile = string.Empty;

    [ObservableProperty]
    private string flagLink = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsSplitFlag))]
    [NotifyPropertyChangedFor(nameof(IsSingleFlag))]
    private string languageFlagLink;

    [ObservableProperty]
    private string registrationDate = string.Empty;

    /// <summary>
    /// Shows both parts separated by a space when either is set, so a code of +39 with no mobile
    /// gives "+39 "; the result is empty only when both parts are empty.
    /// </summary>
    public string PhoneDisplay => !string.IsNullOrEmpty(InternationalCode) || !string.IsNullOrEmpty(Mobile)
        ? $"{InternationalCode} {Mobile}"
        : string.Empty;

    /// <summary>
    /// A non-empty language flag link selects the split-flag layout, and IsSingleFlag is always its
    /// opposite; both are re-announced whenever LanguageFlagLink changes.
    /// </summary>
    public bool IsSplitFlag => !string.IsNullOrEmpty(LanguageFlagLink);
    public bool IsSingleFlag => !IsSplitFlag;

    /// <summary>
    /// UniqueId stays empty until a successful load, so it also serves as the loaded marker.
    /// </summary>
    public bool IsDataLoaded => !string.IsNullOrEmpty(UniqueId);

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDeleteAccountEnabled))]
    private bool isAccountDeletionInProgress = false;

    public bool IsDeleteAccountEnabled => !IsAccountDeletionInProgress;


    [RelayCommand]
    private async Task GetUserInfo()
    {
        var result = await _loginService.GetUserInfo(_sessionService.UniqueId);

        // A true result means the handler has already dealt with a technical failure, so the
        // displayed fields are left as they were.
        if (await _errorHandler.HandleTechnicalErrorAsync(result))
            return;

        if (result.RetCode == ReturnCode.OPERATION_OK)
        {
            // Data may be null even on success; each field then falls back to empty, and
            // RegistrationDate becomes empty because the whole conditional chain yields null. The
            // date is written as day/month/four-digit year. UniqueId is set last so IsDataLoaded
            // turns true only after the other fields hold the new values.
            var user = result.Data;
            Username = user?.Username ?? string.Empty;
            UserLanguage = user?.Language ?? string.Empty;
            InternationalCode = user?.InternationalCode ?? string.Empty;
            Mobile = user?.Phone ?? string.Empty;
            FlagLink = user?.FlagLink ?? string.Empty;
            LanguageFlagLink = user?.LanguageFlagLink;
            RegistrationDate = user?.Creation.ToString("dd/MM/yyyy") ?? string.Empty;
            UniqueId = user?.UniqueId ?? string.Empty;
        }
        else
        {
            await _alertService.ShowErrorSnackbar(Language.UI_ErrorUnexpectedText, durationSeconds: 30);
        }
    }

    [RelayCommand]
    private async Task EditPassword()
    {
        if (Shell.Current != null)
            await Shell.Current.GoToAsync("ChangePassword");
    }

    [RelayCommand]
    private async Task EditPhone()
    {
        if (Shell.Current != null)
            await Shell.Current.GoToAsync("ChangeMobileNumber");
    }

    public async Task DeleteAccountAsync()
    {
        // Raising the flag turns IsDeleteAccountEnabled false; the finally block lowers it on
        // every exit, including the early return and any exception.
        IsAccountDeletionInProgress = true;
        try
        {
            var result = await _loginService.DelUser(_sessionService.UniqueId);

            if (await _errorHandler.HandleTechnicalErrorAsync(result))
                return;

            if (result.RetCode == ReturnCode.OPERATION_OK)
            {
                // The warning is awaited before logout, so it is shown before the session ends.
                await _alertService.ShowWarningSnackbar(Language.UI_AccountDeletedWarningText, durationSeconds: 15);
                await _authSessionService.LogoutAsync(false);
            }
            else
            {
                await _alertService.ShowErrorSnackbar(Language.UI_ErrorUnexpectedText, durationSeconds: 30);
            }
        }
        finally
        {
            IsAccountDeletionInProgress = false;
        }
    }

    public async Task RequestPukAsync()
    {
        if (Shell.Current != null)
            await Shell.Current.GoToAsync("RequestPuk");
    }

    public void ResetForm()
    {
        UniqueId = string.Empty;
        Username = string.Empty;
        UserLanguage = string.Empty;
        InternationalCode = string.Empty;
        Mobile = string.Empty;
        FlagLink = string.Empty;
        LanguageFlagLink = null;
        RegistrationDate = string.Empty;

        // The reload runs through the generated command rather than the method directly, and is
        // skipped when the command reports it cannot execute, as an async relay command does by
        // default while a previous run is still in progress.
        if (GetUserInfoCommand.CanExecute(null))
            GetUserInfoCommand.Execute(null);
    }
}

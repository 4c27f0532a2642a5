/*
 * View model for a form that changes the signed-in user's mobile number. It checks the number's
 * format against the selected country's prefixes locally, and checks whether the number is
 * available on the server while it is being edited. On submit, PrimaryAction first verifies the
 * current password and then branches on the returned code. It may start a lockout countdown, leave
 * for Profile, or send the change request and navigate to OTP validation. _mobileCheckSequence
 * makes sure only the newest availability check updates the form, and an active lockout keeps
 * IsFormValid false. PrepareOnAppearing registers for country-picker results, and every path that
 * leaves the form unregisters and calls ResetForm.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ObleVex.Core.Languages;
using ObleVex.Core.Models;
using ObleVex.Core.Models.Responses;
using ObleVex.Core.Services;
using LannoTro.Core.Messages;
using LannoTro.Services;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace LannoTro.ViewModels;
/// <summary>
/// ViewModel for handling user mobile number changes, including a temporary lockout countdown.
/// </summary>
public partial class ChangeMobileNumberViewModel : ObservableObject, IDefaultActionViewModel
{
    #region Private Fields

    private readonly ILoginService _loginService;
    private readonly ISessionService _sessionService;
    private readonly ICountriesInfoService _countriesInfoService;
    private readonly IAlertService _alertService;
    private readonly IServiceErrorHandler _errorHandler;

    /// <summary>
    /// Ticket counter for availability checks. Each check takes the next value and applies its
    /// result only if no newer check or reset has moved the counter on.
    /// </summary>
    private int _mobileCheckSequence = 0;
    /// <summary>
    /// Holds at most one countdown timer. StartLockoutTimer stops and replaces it, and ResetForm
    /// stops it.
    /// </summary>
    private IDispatcherTimer? _lockoutTimer;

    [ObservableProperty]
    public partial bool IsBusy { get; set; }

    /// <summary>
    /// True while a lockout countdown runs. Through IsFormValid it disables the primary command
    /// until the countdown ends or the form is reset.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsFormValid))]
    [NotifyPropertyChangedFor(nameof(IsLockoutInactive))]
    [NotifyCanExecuteChangedFor(nameof(PrimaryActionCommand))]
    public partial bool IsLockoutActive { get; set; }

    public bool IsLockoutInactive => !IsLockoutActive;

    [ObservableProperty]
    public partial string LockoutTimerDisplay { get; set; } = string.Empty;

    #endregion Private Fields

    public ChangeMobileNumberViewModel(
        IServiceErrorHandler errorHandler,
        ILoginService loginService,
        ISessionService sessionService,
        ICountriesInfoService countriesInfoService,
        IAlertService alertService)
    {
        _errorHandler = errorHandler;
        _loginService = loginService;
        _sessionService = sessionService;
        _countriesInfoService = countriesInfoService;
        _alertService = alertService;

        _sessionService.NavigationCaller = "CM";

        // Index 0 is a placeholder with Id 0. IsCountryCodeSelected needs Id > 0, so this entry
        // counts as no country chosen.
        CountryCodes = new ObservableCollection<CountrySelection>
        {
            new CountrySelection { Id = 0, PrefixCode = Language.UI_CountryCodePickerSelectorText }
        };

        if (_sessionService.CachedCountries != null)
        {
            // Cached countries are appended after the placeholder, sorted by prefix code. If there
            // is no cache, the list holds only the placeholder.
            foreach (var country in _sessionService.CachedCountries
                .Select(CountrySelection.FromCountry)
                .OrderBy(c => c.PrefixCode))
            {
                CountryCodes.Add(country);
            }
        }

        SelectedCountryCode = CountryCodes[0];
    }

    #region Public Properties

    public ObservableCollection<CountrySelection> CountryCodes { get; } = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsFormValid))]
    [NotifyCanExecuteChangedFor(nameof(PrimaryActionCommand))]
    public partial string CurrentPassword { get; set; } = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsFormValid))]
    [NotifyPropertyChangedFor(nameof(IsMobileLocalValid))]
    [NotifyCanExecuteChangedFor(nameof(PrimaryActionCommand))]
    public partial string Mobile { get; set; } = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsCountryCodeSelected))]
    [NotifyPropertyChangedFor(nameof(IsMobileLocalValid))]
    [NotifyPropertyChangedFor(nameof(IsFormValid))]
    [NotifyCanExecuteChangedFor(nameof(PrimaryActionCommand))]
    public partial CountrySelection? SelectedCountryCode { get; set; }

    /// <summary>
    /// Starts as true so the form is not blocked before any remote availability check has run.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsFormValid))]
    [NotifyCanExecuteChangedFor(nameof(PrimaryActionCommand))]
    public partial bool IsMobileNumberValidInDb { get; set; } = true;

    public string PrimaryButtonText => Language.UI_SubmitText;

    #region Business Logics

    /// <summary>
    /// A null selection and the placeholder both give false, because a lifted comparison with null
    /// is false and 0 &gt; 0 is false.
    /// </summary>
    public bool IsCountryCodeSelected
        => SelectedCountryCode?.Id > 0;

    public bool IsMobileLocalValid => CheckMobileNumberLogic();

    /// <summary>
    /// Needs all five conditions: a locally valid number, no negative server check, a real country,
    /// a non-empty password and no active lockout.
    /// </summary>
    public bool IsFormValid => IsMobileLocalValid && IsMobileNumberValidInDb && IsCountryCodeSelected && !string.IsNullOrEmpty(CurrentPassword) && !IsLockoutActive;

    #endregion Business Logics
    #endregion Public Properties

    /// <summary>
    /// Must run before the country picker can send back a selection, because the selection arrives
    /// only as a message.
    /// </summary>
    public void PrepareOnAppearing()
    {
        RegisterCountryMessages();
    }

    public void ResetForm()
    {
        // Bumping the ticket first makes any availability check still awaiting the server drop its
        // result.
        _mobileCheckSequence++;
        _lockoutTimer?.Stop();
        IsLockoutActive = false;
        LockoutTimerDisplay = string.Empty;

        Mobile = string.Empty;
        CurrentPassword = string.Empty;
        // Mobile is already empty here, so the change handler for SelectedCountryCode does not
        // start a new availability check. Reordering these lines would start one.
        SelectedCountryCode = CountryCodes[0];
        IsMobileNumberValidInDb = true;
    }

    #region Commands
    #region PrimaryActionCommand

    /// <summary>
    /// The command is enabled only while IsFormValid holds. Each property marked with
    /// NotifyCanExecuteChangedFor refreshes that state.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanExecutePrimaryAction))]
    private async Task PrimaryAction() => await ChangeMobileNumber();

    private bool CanExecutePrimaryAction() => IsFormValid;

    private async Task ChangeMobileNumber()
    {
        // Repeats the CanExecute rule, because the method can still be reached when the binding
        // has not refreshed.
        if (!IsFormValid)
        {
            await _alertService.ShowErrorSnackbar(Language.UI_InvalidInputText);
            return;
        }

        // Blocks a second submit while one is running. The finally block clears the flag on every
        // exit, including early returns.
        if (IsBusy) return;
        IsBusy = true;

        try
        {
            // STEP A: Check current password validity (general user auth shared path)
            var passwordCheck = await _loginService.CheckPasswordValidity(_sessionService.UniqueId, CurrentPassword, "CM");
            // When the error handler reports a technical failure, the flow stops without touching
            // the form.
            if (await _errorHandler.HandleTechnicalErrorAsync(passwordCheck)) return;

            switch (passwordCheck.RetCode)
            {
                case ReturnCode.INVALID_PASSWORD: // Invalid password, but under threshold
                    CurrentPassword = string.Empty;
                    await _alertService.ShowWarningSnackbar(Language.UI_InvalidPasswordText);
                    break;
                
                case ReturnCode.ACCOUNT_LOCKED: // Temporary lock (ISLOCKED)
                    CurrentPassword = string.Empty;
                    // The server's numeric value is used as seconds. Math.Max turns zero or
                    // negative values into 1, and the cast drops fractions, so 90.7 becomes 90.
                    double rawSeconds = Convert.ToDouble(passwordCheck.ReturnedNumericValue);

                    StartLockoutTimer((int)Math.Max(1, rawSeconds));
                    break;

                case ReturnCode.PUK_BLOCKED: // Suspended account (ISSUSPENDED)
                    await _alertService.ShowErrorSnackbar(Language.UI_AccountLockedText);
                    
                    // Navigation needs a Shell, but unregistering and resetting happen either way.
                    if (Shell.Current is not null)
                        await Shell.Current.GoToAsync("//Profile");
                    UnregisterCountryMessages();
                    ResetForm();
                    break;

                // Reached only after the password is accepted. IsFormValid was checked at entry,
                // which backs the null-forgiving use of SelectedCountryCode below.
                case ReturnCode.OPERATION_OK: // Success - Proceed to send SMS endpoint
                    // STEP B: Send the mobile modification request to SMS server
                    var updateResult = await _loginService.ChangeMobileNumber(
                        _sessionService.UniqueId, 
                        SelectedCountryCode!.Id,
                        SelectedCountryCode.CultureCode!, 
                        Mobile.Trim());
                        
                    if (await _errorHandler.HandleTechnicalErrorAsync(updateResult)) return;

                    switch (updateResult.RetCode)
                    {
                        case ReturnCode.OPERATION_OK: // Success, SMS sent
                            // Keeps the country's culture code for the coming SMS step and falls
                            // back to "en". NavigationCaller is switched before navigating to OTP
                            // validation.
                            _sessionService.PendingSmsLang = SelectedCountryCode.CultureCode ?? "en";
                            _sessionService.NavigationCaller = "CN";
                            
                            if (Shell.Current is not null)
                                await Shell.Current.GoToAsync("///OtpValidation");
                            UnregisterCountryMessages();
                            ResetForm();
                            break;
                        case -1: // Invalid input / Empty required fields
                            await _alertService.ShowWarningSnackbar(Language.UI_InvalidInputText);
                            break;
                        case -7: // Demo account / marketing non sms authorized
                            await _alertService.ShowWarningSnackbar(Language.UI_DemoAccountRestrictedText);
                            if (Shell.Current is not null) await Shell.Current.GoToAsync("//Profile");
                            UnregisterCountryMessages();
                            ResetForm();
                            break;
                        case ReturnCode.SMS_FAILURE: // SMS sending failed
                            await _alertService.ShowWarningSnackbar(Language.DATABASE_SMS_ERROR);
                            break;
                        case -429: // Daily mobile change limit reached
                            await _alertService.ShowWarningSnackbar(Language.UI_PhoneChangeDailyLimitText);
                            if (Shell.Current is not null) await Shell.Current.GoToAsync("//Profile");
                            UnregisterCountryMessages();
                            ResetForm();
                            break;
                        default:
                            await _alertService.ShowErrorSnackbar(Language.UI_ErrorUnexpectedText);
                            if (Shell.Current is not null) await Shell.Current.GoToAsync("//Profile");
                            UnregisterCountryMessages();
                            ResetForm();
                            break;
                    }
                    break;

                default:
                    CurrentPassword = string.Empty;
                    await _alertService.ShowErrorSnackbar(Language.UI_ErrorUnexpectedText);
                    break;
            }
        }
        finally
        {
            // Runs after every branch, including the returns after technical errors.
            IsBusy = false;
        }
    }

    #endregion PrimaryActionCommand

    #region LOCKOUT TIMER

    /// <summary>
    /// Initializes and starts a UI-thread safe countdown timer using the native .NET MAUI Dispatcher.
    /// </summary>
    private void StartLockoutTimer(int seconds)
    {
        // Set first so the form is disabled at once, before the timer exists.
        IsLockoutActive = true;

        // Stopping the old timer keeps two countdowns from both changing the display.
        _lockoutTimer?.Stop();
        _lockoutTimer = Application.Current!.Dispatcher.CreateTimer();
        _lockoutTimer.Interval = TimeSpan.FromSeconds(1);

        // The lambda captures remaining, and the full value is shown before the first tick. For
        // seconds = 3 the display reads 00:03, then 00:02 and 00:01, and it clears on the third
        // tick.
        int remaining = seconds;
        UpdateLockoutTimerDisplay(remaining);

        _lockoutTimer.Tick += (s, e) =>
        {
            remaining--;
            if (remaining <= 0)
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

    /// <summary>
    /// Formats the remaining time:
    /// Under 1 hour = MM:SS | 1 hour or more = HH:MM:SS
    /// </summary>
    private void UpdateLockoutTimerDisplay(int remainingSeconds)
    {
        TimeSpan time = TimeSpan.FromSeconds(remainingSeconds);
        // TotalHours is cast, so hours can go past 24. For example, 3725 s gives 01:02:05, 125 s
        // gives 02:05, and 90000 s gives 25:00:00.
        LockoutTimerDisplay = time.TotalHours >= 1
            ? $"{(int)time.TotalHours:D2}:{time.Minutes:D2}:{time.Seconds:D2}" 
            : $"{time.Minutes:D2}:{time.Seconds:D2}";
    }

    #endregion LOCKOUT TIMER

    #region Lifecycle-Control commands

    [RelayCommand]
    public async Task Abandon()
    {
        // Clears the caller marker set by the constructor before leaving for Profile.
        _sessionService.NavigationCaller = string.Empty;
        if (Shell.Current is not null) await Shell.Current.GoToAsync("//Profile");
        UnregisterCountryMessages();
        ResetForm();
    }

    [RelayCommand]
    private async Task OpenCountryPicker()
    {
        if (Shell.Current is not null)
        {
            // Passes the view model's own collection to the picker. The choice comes back as a
            // CountrySelectedMessage, not as a return value.
            var parameters = new Dictionary<string, object>
            {
                ["Countries"] = CountryCodes
            };
            await Shell.Current.GoToAsync($"CountryPicker", parameters);
        }
    }

    /// <summary>
    /// Checks mobile number availability, discarding results of superseded checks.
    /// </summary>
    [RelayCommand]
    private async Task CheckMobileNumberWhileFocused()
    {
        // Lightweight ticket counter increment
        int sequence = ++_mobileCheckSequence;

        // The placeholder (Id 0) triggers a warning and marks the number invalid, but only if this
        // check is still the newest.
        if (SelectedCountryCode!.Id <= 0)
        {
            await _alertService.ShowWarningSnackbar(Language.UI_InternationalPhoneCodeNotSelectedText);
            if (sequence == _mobileCheckSequence) IsMobileNumberValidInDb = false;
            return;
        }

        // Numbers shorter than 9 characters skip the server call and are treated as available, so
        // local validation alone rejects them.
        if (string.IsNullOrWhiteSpace(Mobile) || Mobile.Length < 9)
        {
            if (sequence == _mobileCheckSequence) IsMobileNumberValidInDb = true;
            return;
        }

        // The number is sent as the country's international code followed by Mobile as typed, with
        // Guid.Empty as the first argument.
        var result = await _loginService.CheckMobileNumberAvailability(Guid.Empty.ToString(), SelectedCountryCode.InternationalCode + Mobile);
        // On a technical failure the previous availability flag is kept.
        if (await _errorHandler.HandleTechnicalErrorAsync(result)) return;

        // Defensive Double Check: Is this result still processing the active text input?
        if (sequence != _mobileCheckSequence) return;

        // A return code of 0 marks the number as unusable, and any other code accepts it. For
        // example, RetCode 0 shows the warning and disables submit.
        IsMobileNumberValidInDb = result.RetCode != 0;
        if (!IsMobileNumberValidInDb)
            await _alertService.ShowWarningSnackbar(Language.DATABASE_MOBILE_NUMBER_INVALID);
    }

    #endregion Lifecycle-Control commands

    private void RegisterCountryMessages()
    {
        // Unregistering first lets PrepareOnAppearing run on every appearance, because the
        // messenger rejects a second registration of the same recipient for the same message type.
        WeakReferenceMessenger.Default.Unregister<CountrySelectedMessage>(this);
        WeakReferenceMessenger.Default.Register<CountrySelectedMessage>(this, (recipient, message) =>
        {
            // Assigning the property raises the dependent notifications and
            // OnSelectedCountryCodeChanged, which may start an availability check.
            SelectedCountryCode = message.Value;
        });
    }

    private void UnregisterCountryMessages()
    {
        WeakReferenceMessenger.Default.Unregister<CountrySelectedMessage>(this);
    }

    private bool CheckMobileNumberLogic()
    {
        // No country or a blank number fails at once.
        if (SelectedCountryCode == null || string.IsNullOrWhiteSpace(Mobile))
            return false;

        // Requires 9 to 12 characters, all digits, so spaces or a leading plus sign fail here.
        if (Mobile.Length is < 9 or > 12 || !Mobile.All(char.IsDigit))
            return false;

        var cleanedMobile = Mobile.Trim();
        // A country with no prefix list accepts any number that passed the length and digit rules.
        if (string.IsNullOrWhiteSpace(SelectedCountryCode.MobilePrefixes))
            return true;

        // The prefixes are a comma-separated list. With "6, 7", the number 612345678 passes and
        // 512345678 fails.
        return SelectedCountryCode.MobilePrefixes
            .Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(p => p.Trim())
            .Any(prefix => cleanedMobile.StartsWith(prefix));
    }
    #endregion Commands
    #region Implementation of Interfaces

    /// <summary>
    /// Exposes the primary command as the default action for IDefaultActionViewModel.
    /// </summary>
    public ICommand? DefaultActionCommand => PrimaryActionCommand;
    /// <summary>
    /// Native CommunityToolkit interception hook: automatically fires whenever SelectedCountryCode property is successfully bound
    /// </summary>
    partial void OnSelectedCountryCodeChanged(CountrySelection? value)
    {
        // Prevent firing an infinite query stream at startup while the initial input field is still blank
        if (!string.IsNullOrWhiteSpace(Mobile) && Mobile.Length >= 9)
        {
            // Queued on the main thread so the check runs after the property change has finished.
            // It is only queued when Mobile has at least 9 characters.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                CheckMobileNumberWhileFocusedCommand.Execute(null);
            });
        }
    }
    #endregion Implementation of Interfaces
}

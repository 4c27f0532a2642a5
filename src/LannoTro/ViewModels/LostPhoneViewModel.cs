using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using System.Linq;
using ObleVex.Core.Services;
using ObleVex.Core.Models;
using LannoTro.Core.Messages;
using ObleVex.Core.Models.Responses;
using LannoTro.Services;
using ObleVex.Core.Languages;

using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;

namespace LannoTro.ViewModels;

/// <summary>
/// ViewModel for the lost phone / PUK validation page.
/// Handles form state, lockout timer, and navigation to OTP validation.
/// </summary>
public partial class LostPhoneViewModel : ObservableObject, IDefaultActionViewModel
{
    private const string PukAlphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
    private const int PukLength = 12;

    private readonly ILoginService _loginService;
    private readonly ISessionService _sessionService;
    private readonly ICountriesInfoService _countriesInfoService;
    private readonly IAlertService _alertService;
    private readonly IServiceErrorHandler _errorHandler;

    /// <summary>
    /// Each mobile check takes a number from this counter. A result is applied only if no newer
    /// check or ResetForm has moved it on.
    /// </summary>
    private int _mobileCheckSequence;
    private IDispatcherTimer? _lockoutTimer;

    /// <summary>
    /// True when the user came from the forgot-password flow. Read from _sessionService.NavigationCaller;
    /// <see cref="PrepareOnAppearing"/> refreshes <see cref="IsForgotPasswordMode"/> at page appearing.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IntroText))]
    [NotifyPropertyChangedFor(nameof(SecretHintText))]
    [NotifyPropertyChangedFor(nameof(SecretFieldLabel))]
    private bool _isForgotPasswordMode;

    /// <summary>Intro sentence above the form.</summary>
    public string IntroText =>
        IsForgotPasswordMode
            ? Language.UI_LostPhoneForgotIntroText
            : Language.UI_LostPhoneIntroText;

    /// <summary>Hint inside the secret entry.</summary>
    public string SecretHintText =>
        IsForgotPasswordMode
            ? Language.UI_RecoveryCodeInputHintText
            : Language.UI_PukHintText;

    /// <summary>Field label.</summary>
    public string SecretFieldLabel =>
        IsForgotPasswordMode
            ? Language.UI_RecoveryCodeInputLabel
            : Language.UI_PukFieldLabel;

    /// <summary>Country picker entries. Entry 0 = placeholder ("select code").</summary>
    public ObservableCollection<CountrySelection> CountryCodes { get; } = new();

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsFormValid))]
    [NotifyPropertyChangedFor(nameof(IsLockoutInactive))]
    [NotifyCanExecuteChangedFor(nameof(PrimaryActionCommand))]
    private bool _isLockoutActive;

    [ObservableProperty]
    private string _lockoutTimerDisplay = string.Empty;

    // --- PUK (form field) ---

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsFormValid), nameof(IsPukLocalValid))]
    [NotifyCanExecuteChangedFor(nameof(PrimaryActionCommand))]
    private string _puk = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsFormValid), nameof(IsMobileLocalValid))]
    [NotifyCanExecuteChangedFor(nameof(PrimaryActionCommand))]
    private string _mobile = string.Empty;

    // --- Country code ---

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsCountryCodeSelected), nameof(IsMobileLocalValid), nameof(IsFormValid))]
    [NotifyCanExecuteChangedFor(nameof(PrimaryActionCommand))]
    private CountrySelection? _selectedCountryCode;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsFormValid))]
    [NotifyCanExecuteChangedFor(nameof(PrimaryActionCommand))]
    private bool _isMobileNumberValidInDb = true;

    public string PrimaryButtonText => Language.UI_SubmitText;
    /// <summary>
    /// Id 0 is the placeholder entry, so it counts as no selection.
    /// </summary>
    public bool IsCountryCodeSelected => SelectedCountryCode is not null && SelectedCountryCode.Id > 0;
    public bool IsMobileLocalValid => CheckMobileNumberLogic();

    public bool IsPukLocalValid => Puk.Replace("-", string.Empty).Length == PukLength;

    // Button enable state. Lockout and busy stay independent:
    // IsLockoutActive disables the button but does NOT clear IsBusy,
    // so a request in progress keeps its own busy semantics.
    public bool IsFormValid =>
        IsMobileLocalValid &&
        IsMobileNumberValidInDb &&
        IsCountryCodeSelected &&
        IsPukLocalValid &&
        !IsLockoutActive;

    public bool IsLockoutInactive => !IsLockoutActive;

    public LostPhoneViewModel(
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

        // Replaces the collection from the initializer: the placeholder first, then the cached
        // countries sorted by PrefixCode. With no cache, the list holds only the placeholder.
        CountryCodes = new ObservableCollection<CountrySelection>
        {
            new CountrySelection { Id = 0, PrefixCode = Language.UI_CountryCodePickerSelectorText }
        };

        if (_sessionService.CachedCountries is not null)
        {
            foreach (var country in _sessionService.CachedCountries
                         .Select(CountrySelection.FromCountry)
                         .OrderBy(c => c.PrefixCode))
            {
                CountryCodes.Add(country);
            }
        }

        // Default: placeholder (id=0). Overridden by OpenCountryPicker if user selects a country.
        SelectedCountryCode = CountryCodes[0];
    }

    /// <summary>
    /// Upper-cases the input, keeps only PUK alphabet characters (max <see cref="PukLength"/>)
    /// and groups them in blocks of four separated by dashes.
    /// </summary>
    private static string FormatPuk(string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return string.Empty;
        }

        var cleaned = new string(input.ToUpperInvariant()
            .Where(c => PukAlphabet.Contains(c))
            .Take(PukLength)
            .ToArray());

        var groups = new List<string>();
        for (int i = 0; i < cleaned.Length; i += 4)
        {
            groups.Add(cleaned.Substring(i, Math.Min(4, cleaned.Length - i)));
        }

        return string.Join('-', groups);
    }

    /// <summary>Called by C# code-behind at OnAppearing.</summary>
    public void PrepareOnAppearing()
    {
        // Re-read on every appearing, since the same view model can be reached from the login page
        // or from the PUK check ("VP").
        IsForgotPasswordMode = _sessionService.NavigationCaller == "VP";
        // RegisterCountryMessages unregisters before registering, so repeated appearing keeps a
        // single handler. WeakReferenceMessenger throws if the same recipient registers twice for
        // one message type.
        RegisterCountryMessages();
    }

    /// <summary>Resets all form state. Called after successful OTP navigation.</summary>
    public void ResetForm()
    {
        // Bumping the counter discards any mobile check still in flight.
        _mobileCheckSequence++;
        _lockoutTimer?.Stop();
        IsLockoutActive = false;
        LockoutTimerDisplay = string.Empty;
        Mobile = string.Empty;
        Puk = string.Empty;
        SelectedCountryCode = CountryCodes[0];
        IsMobileNumberValidInDb = true;
    }

    private void RegisterCountryMessages()
    {
        WeakReferenceMessenger.Default.Unregister<CountrySelectedMessage>(this);
        WeakReferenceMessenger.Default.Register<CountrySelectedMessage>(this, (_, message) =>
        {
            SelectedCountryCode = message.Value;
        });
    }

    private void UnregisterCountryMessages()
    {
        WeakReferenceMessenger.Default.Unregister<CountrySelectedMessage>(this);
    }

    [RelayCommand(CanExecute = nameof(CanExecutePrimaryAction))]
    private async Task PrimaryAction()
    {
        await RequestLostPhone();
    }

    private bool CanExecutePrimaryAction() => IsFormValid;

    /// <summary>
    /// Submits the lost-phone request.
    /// On success (retCode == 1) navigates to OTP validation.
    /// On failure, shows the matching message and manages lockout.
    /// </summary>
    private async Task RequestLostPhone()
    {
        // Repeats the CanExecute rule, showing a message instead of sending an invalid request.
        if (!IsFormValid)
        {
            await _alertService.ShowErrorSnackbar(Language.UI_InvalidInputText);
            return;
        }

        if (IsBusy)
        {
            return;
        }

        IsBusy = true;
        try
        {
            ServiceOperationResult result;

            // The two modes call different services with the same arguments.
            if (IsForgotPasswordMode)
            {
                result = await _loginService.RequestLostPhoneForgot(
                    "00000000-0000-0000-0000-000000000000",
                    _sessionService.UniqueId,
                    Puk,
                    SelectedCountryCode!.Id,
                    SelectedCountryCode.CultureCode!,
                    Mobile.Trim());
            }
            else
            {
                result = await _loginService.RequestLostPhone(
                    "00000000-0000-0000-0000-000000000000",
                    _sessionService.UniqueId,
                    Puk,
                    SelectedCountryCode!.Id,
                    SelectedCountryCode.CultureCode!,
                    Mobile.Trim());
            }

            if (await _errorHandler.HandleTechnicalErrorAsync(result))
            {
                return;
            }

            switch (result.RetCode)
            {
                // Success - SMS sent, go to OTP validation
                case ReturnCode.OPERATION_OK:
                    // The SMS language for the next step comes from the chosen country's culture,
                    // or "en" if it has none.
                    _sessionService.PendingSmsLang = SelectedCountryCode!.CultureCode ?? "en";
                    // "VH" and "LH" tell the OTP step which of the two requests was sent.
                    _sessionService.NavigationCaller = IsForgotPasswordMode ? "VH" : "LH";
                    if (Shell.Current is not null)
                    {
                        await Shell.Current.GoToAsync("///OtpValidation");
                    }
                    // Stops listening for picker results and clears the form once the page has
                    // been left.
                    UnregisterCountryMessages();
                    ResetForm();
                    break;

                // Wrong PUK—stay on page, clear PUK field
                case 0:
                    Puk = string.Empty;
                    await _alertService.ShowWarningSnackbar(IsForgotPasswordMode ?
                        Language.UI_RecoveryCodeNotValidText : Language.UI_PukNotValidText);
                    break;

                // Server returned "PUK not found" as -1: surface as wrong-PUK instead of a
                // generic database error, so the user can retry without losing context.
                case -1 when result.RetCodeConstant == "USER_NOT_FOUND":
                    Puk = string.Empty;
                    await _alertService.ShowWarningSnackbar(IsForgotPasswordMode ?
                        Language.UI_RecoveryCodeNotValidText : Language.UI_PukNotValidText);
                    break;

                // Number invalid—stay on page
                case -1:
                    await _alertService.ShowWarningSnackbar(Language.DATABASE_MOBILE_NUMBER_INVALID);
                    break;

                // Too many wrong PUK attempts—lockout countdown, stay on page
                case -3:
                case -2:
                    Puk = string.Empty;
                    // Math.Max keeps the lockout to at least one second, even when the server
                    // sends no value.
                    StartLockoutTimer(Math.Max(1, (int)Convert.ToDouble(result.ReturnedNumericValue ?? 0)));
                    break;

                // Request already pending—show until when, then return to login
                case -409:

                    // The pending period is in seconds from now and is shown as a short date in
                    // the current culture. For example, 172800 seconds shows the date two days
                    // ahead.
                    var stopPeriod = Convert.ToDouble(result.ReturnedNumericValue ?? 0);

                    await _alertService.ShowWarningSnackbar(string.Format(
                        Language.UI_LostPhoneAlreadyPendingText,
                        DateTime.Now.AddSeconds(stopPeriod).ToString("d")));

                    await LeaveToLoginAsync();
                    break;

                // Daily phone-change limit reached—return to login
                case -429:
                    await _alertService.ShowWarningSnackbar(Language.UI_PhoneChangeDailyLimitText);
                    await LeaveToLoginAsync();
                    break;

                // Register request expired (saved pending record missing or its pending stamp cleared) - return to login
                case -401:
                    await _alertService.ShowWarningSnackbar(Language.UI_LostPhoneRequestExpiredText);
                    await LeaveToLoginAsync();
                    break;

                // SMS provider unavailable—show and stay on page
                case ReturnCode.SMS_FAILURE:
                    await _alertService.ShowWarningSnackbar(Language.DATABASE_SMS_ERROR);
                    break;

                // Any other code - show unexpected error, reset session and return to login
                default:
                    await _alertService.ShowErrorSnackbar(Language.UI_ErrorUnexpectedText);
                    await LeaveToLoginAsync();
                    break;
            }
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Resets the session id and caller, then leaves, unregisters and resets the form. The login
    /// page is left, not just the form.
    /// </summary>
    private async Task LeaveToLoginAsync()
    {
        _sessionService.UniqueId = "00000000-0000-0000-0000-000000000000";
        _sessionService.NavigationCaller = string.Empty;
        if (Shell.Current is not null)
        {
            await Shell.Current.GoToAsync("//Login");
        }
        UnregisterCountryMessages();
        ResetForm();
    }

    /// <summary>
    /// Starts the lockout countdown.
    /// Disables the primary button for <paramref name="seconds"/> seconds, updating the display every second.
    /// When the timer expires, re-enables the button and clears the display.
    /// </summary>
    private void StartLockoutTimer(int seconds)
    {
        // Lockout only disables the button; it does not touch IsBusy.
        IsLockoutActive = true;
        _lockoutTimer?.Stop();

        // The dispatcher timer ticks on the main thread, so the command's CanExecute
        // is re-evaluated on the same thread as the UI.
        _lockoutTimer = Application.Current!.Dispatcher.CreateTimer();
        _lockoutTimer.Interval = TimeSpan.FromSeconds(1);
        int remaining = seconds;
        UpdateLockoutTimerDisplay(remaining);

        _lockoutTimer.Tick += (_, _) =>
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

    private void UpdateLockoutTimerDisplay(int remainingSeconds)
    {
        var ts = TimeSpan.FromSeconds(remainingSeconds);
        LockoutTimerDisplay = ts.TotalHours >= 1
            ? $"{(int)ts.TotalHours:D2}:{ts.Minutes:D2}:{ts.Seconds:D2}"
            : $"{ts.Minutes:D2}:{ts.Seconds:D2}";
    }

    [RelayCommand]
    public async Task Abandon()
    {
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;
        try
        {
            // The result is ignored and any exception is swallowed, so the user leaves for login
            // whatever ReqOtp does.
            await _loginService.ReqOtp(
            "00000000-0000-0000-0000-000000000000",
            _sessionService.UniqueId,
            _sessionService.SmsLang,
            IsForgotPasswordMode ? "VP" : "LP",
            6);
        }
        catch { /* best-effort */ }
        finally
        {
            IsBusy = false;
        }

        // Runs after finally, so IsBusy is already false when the form is reset.
        await LeaveToLoginAsync();
    }

    [RelayCommand]
    private async Task OpenCountryPicker()
    {
        if (Shell.Current is not null)
        {
            await Shell.Current.GoToAsync("CountryPicker", new Dictionary<string, object>
            {
                { "Countries", CountryCodes }
            });
        }
    }

    [RelayCommand]
    private async Task CheckMobileNumberWhileFocused()
    {
        var sequence = ++_mobileCheckSequence;
        // With the placeholder selected, the number is marked unusable, which keeps the form
        // invalid until a country is chosen.
        if (SelectedCountryCode!.Id <= 0)
        {
            await _alertService.ShowWarningSnackbar(Language.UI_InternationalPhoneCodeNotSelectedText);
            if (sequence == _mobileCheckSequence)
            {
                IsMobileNumberValidInDb = false;
            }
            return;
        }

        // A number that is too short is not sent and counts as available; the local rule still
        // rejects it.
        if (string.IsNullOrWhiteSpace(Mobile) || Mobile.Length < 9)
        {
            if (sequence == _mobileCheckSequence)
            {
                IsMobileNumberValidInDb = true;
            }
            return;
        }

        var mobileNumber = SelectedCountryCode.InternationalCode + Mobile;

        var result = await _loginService.CheckMobileNumberAvailability(
            "00000000-0000-0000-0000-000000000000",
            mobileNumber);

        // After a technical error, IsMobileNumberValidInDb keeps its previous value.
        if (await _errorHandler.HandleTechnicalErrorAsync(result))
        {
            return;
        }

        // Checked after the await, so a late answer cannot overwrite a newer check or a reset
        // form.
        if (sequence != _mobileCheckSequence)
        {
            return;
        }

        // Only RetCode 0 marks the number as unusable; every other code lets the form proceed.
        IsMobileNumberValidInDb = result.RetCode != 0;

        if (!IsMobileNumberValidInDb)
        {
            await _alertService.ShowWarningSnackbar(Language.DATABASE_MOBILE_NUMBER_INVALID);
        }
    }

    private bool CheckMobileNumberLogic()
    {
        if (SelectedCountryCode is null || string.IsNullOrWhiteSpace(Mobile))
            return false;

        // Length check - 9 to 12 digits, all numeric
        if (Mobile.Length < 9 || Mobile.Length > 12 || !Mobile.All(char.IsDigit))
            return false;

        var cleanedMobile = Mobile.Trim();

        // No prefix list configured - accept
        if (string.IsNullOrWhiteSpace(SelectedCountryCode.MobilePrefixes))
            return true;

        // Prefix check
        var allowedPrefixes = SelectedCountryCode.MobilePrefixes.Split(',', StringSplitOptions.RemoveEmptyEntries);
        // Prefixes are comma-separated and trimmed: "6, 7" accepts "612345678" and "712345678".
        return allowedPrefixes.Select(p => p.Trim())
                              .Any(prefix => cleanedMobile.StartsWith(prefix));
    }
    public ICommand DefaultActionCommand => PrimaryActionCommand;


    /// <summary>
    /// Re-formats the PUK on every keystroke.
    /// </summary>
    partial void OnPukChanged(string value)
    {
        // Writing the formatted value fires this handler again; the second pass finds the value
        // unchanged and stops.
        var formatted = FormatPuk(value);
        if (!string.Equals(formatted, value, StringComparison.Ordinal))
        {
            Puk = formatted;
        }
    }

    partial void OnSelectedCountryCodeChanged(CountrySelection? value)
    {
        // Re-validate the mobile number when a new country code is selected.
        if (!string.IsNullOrWhiteSpace(Mobile) && Mobile.Length >= 9)
        {
            // Posted to the main thread so the check runs after this property change has finished.
            // It runs only when the number is long enough to be sent.
            MainThread.BeginInvokeOnMainThread(() => CheckMobileNumberWhileFocusedCommand.Execute(null));
        }
    }
}

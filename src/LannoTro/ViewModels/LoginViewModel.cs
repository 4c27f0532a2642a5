/*
 * Drives a login screen that signs a user in with username and password or, when the server asks
 * for it, with a PUK, and then moves on to OTP validation. One command, LoginCommand, serves both
 * modes: LoginAsync checks IsPukMode and either calls the login service or hands off to
 * CheckPukAsync. Both paths turn server return codes into snackbars, session values, navigation or
 * a lockout countdown. While the one-second lockout countdown runs, it disables the command and
 * hides both links. Whether the command can run depends on IsFormValid, IsBusy and
 * IsLockoutActive, and their change hooks re-check CanLogin.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Languages;
using ObleVex.Core.Models.Responses;
using ObleVex.Core.Services;
using LannoTro.Services;


namespace LannoTro.ViewModels;

public partial class LoginViewModel : ObservableObject, IDefaultActionViewModel
{
    #region Private Fields
    private readonly ILoginService _loginService;
    private readonly ISessionService _sessionService;
    private readonly IAlertService _alertService;
    private readonly IServiceErrorHandler _errorHandler;
    private readonly string _logContext;
    /// <summary>
    /// Null until the first lockout; it is replaced on each StartLockoutTimer call and stopped by
    /// ResetForm.
    /// </summary>
    private Microsoft.Maui.Dispatching.IDispatcherTimer? _lockoutTimer;
    #endregion // Private Fields

    #region Constructors
    public LoginViewModel(ILoginService loginService, ISessionService sessionService, IAlertService alertService, IServiceErrorHandler errorHandler)
    {
        // Uses the runtime type's name, so every Tracer entry from this instance carries it.
        _logContext = GetType().Name;
        _loginService = loginService;
        _sessionService = sessionService;
        _alertService = alertService;
        _errorHandler = errorHandler;

        Tracer.Log(LogLevel.Verbose, LogCategory.MethodCall, _logContext, "Ctor");
    }
    #endregion // Constructors

    #region Fields
    /// <summary>
    /// Only characters in this set survive FormatPuk; anything else, including dashes and spaces,
    /// is dropped before grouping.
    /// </summary>
    private const string PukAlphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
    private const int PukLength = 12;

    /// <summary>
    /// True while a lockout countdown runs; it blocks CanLogin and hides both links, and the
    /// attributes re-raise the dependent properties so bindings refresh.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowCreateAccountLink))]
    [NotifyPropertyChangedFor(nameof(ShowBackToLoginLink))]
    [NotifyPropertyChangedFor(nameof(IsLockoutInactive))]
    private bool _isLockoutActive;

    [ObservableProperty]
    private string _lockoutTimerDisplay = string.Empty;

    /// <summary>
    /// Switches the screen between password entry and PUK entry; a -4 login response sets it, and
    /// BackToLogin or ResetForm clear it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsPasswordMode))]
    [NotifyPropertyChangedFor(nameof(ActionButtonText))]
    [NotifyPropertyChangedFor(nameof(ShowCreateAccountLink))]
    [NotifyPropertyChangedFor(nameof(ShowBackToLoginLink))]
    private bool _isPukMode;

    public bool IsLockoutInactive => !IsLockoutActive;
    public bool IsPasswordMode => !IsPukMode;
    public string ActionButtonText => IsPukMode ? Language.UI_PukVerifyButtonText : Language.UI_LoginText;
    public bool ShowCreateAccountLink => !IsPukMode && !IsLockoutActive;
    public bool ShowBackToLoginLink => IsPukMode && !IsLockoutActive;
    #endregion

    #region Properties
    [ObservableProperty]
    private string _username = string.Empty;

    [ObservableProperty]
    private string _password = string.Empty;

    [ObservableProperty]
    private string _puk = string.Empty;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private bool _isFormValid;


    /// <summary>
    /// Accepts only 4 to 64 ASCII letters or digits, so "ab_12" fails the pattern. These are not
    /// listed in NotifyPropertyChangedFor, so OnUsernameChanged and OnPasswordChanged raise them by
    /// hand.
    /// </summary>
    public bool IsUsernameLocalValid => !string.IsNullOrWhiteSpace(Username) && Username.Length >= 4 && Username.Length <= 64 && Regex.IsMatch(Username, "^[a-zA-Z0-9]+$");
    public bool IsPasswordLocalValid => !string.IsNullOrWhiteSpace(Password) && Password.Length >= 4 && Password.Length <= 64 && Regex.IsMatch(Password, "^[a-zA-Z0-9]+$");
    /// <summary>
    /// Counts characters after removing dashes, so "ABCD-EFGH-JKLM" (12) is valid and
    /// "ABCD-EFGH-JKL" (11) is not.
    /// </summary>
    public bool IsPukLocalValid => Puk.Replace("-", string.Empty).Length == PukLength;
    #endregion // Properties

    /// <summary>
    /// Lets the view's default action run the same command, which serves both password and PUK
    /// modes.
    /// </summary>
    public ICommand DefaultActionCommand => LoginCommand;

    #region Methods
    /// <summary>
    /// Each input's change hook calls NotifyCanExecuteChanged, so the button enables and disables
    /// as these values flip.
    /// </summary>
    bool CanLogin() => IsFormValid && !IsBusy && !IsLockoutActive;

    static string FormatPuk(string input)
    {
        if (string.IsNullOrEmpty(input)) return string.Empty;
        // Upper-cases, keeps alphabet characters and caps at 12: "abcd efgh-jkl" becomes
        // "ABCDEFGHJKL" before grouping.
        var clean = new string(input.ToUpperInvariant().Where(c => PukAlphabet.Contains(c)).Take(PukLength).ToArray());
        var parts = new System.Collections.Generic.List<string>();
        // Groups of four joined by dashes; the last group may be shorter, e.g. "ABCD-EFGH-JKL".
        for (int i = 0; i < clean.Length; i += 4)
        {
            parts.Add(clean.Substring(i, Math.Min(4, clean.Length - i)));
        }
        return string.Join('-', parts);
    }

    [RelayCommand(CanExecute = nameof(CanLogin))]
    async Task LoginAsync()
    {
        Tracer.Log(LogLevel.Normal, LogCategory.Connectivity, _logContext, "Login Command Execution START");
        // Setting IsBusy disables the command through OnIsBusyChanged, which blocks a second run
        // at the same time. The finally block clears it on every exit, including early returns and
        // exceptions.
        IsBusy = true;

        try
        {
            // In PUK mode the same command verifies the PUK instead of logging in.
            if (IsPukMode)
            {
                await CheckPukAsync();
                return;
            }

            var sw = Stopwatch.StartNew();
            var result = await _loginService.Login(
                "00000000-0000-0000-0000-000000000000",
                Username ?? string.Empty,
                Password ?? string.Empty);
            sw.Stop();

            Tracer.Log(LogLevel.Verbose, LogCategory.WebService, _logContext, $"Server response in {sw.ElapsedMilliseconds}ms. RetCode: {result.RetCode} ({result.RetCodeConstant})");

            // Tech error (network, CriticalRetry, serialization)
            if (await _errorHandler.HandleTechnicalErrorAsync(result))
                return;

            switch (result.RetCode)
            {
                case ReturnCode.OPERATION_OK:
                    // Stores the returned text value in the session, or the fixed literal when it
                    // is null. NavigationCaller "LP" here differs from the "VP" set on the PUK
                    // path.
                    _sessionService.UniqueId = result.ReturnedTextValue ?? "00000000-0000-0000-0000-000000000000";
                    _sessionService.NavigationCaller = "LP";

                    // Without a Shell the session is still updated, but no snackbar or navigation
                    // happens.
                    if (Shell.Current != null)
                    {
                        if (result.RetCodeConstant == "PRE_LOGIN_PHONE_CHANGED")
                        {
                            await _alertService.ShowSuccessSnackbar(Language.UI_LostPhoneAppliedText);
                        }
                        await Shell.Current.GoToAsync("///OtpValidation");
                    }
                    break;

                case -1:
                case 0: // User not found, Old password not verified
                    await _alertService.ShowWarningSnackbar(Language.UI_CredentialsNotValidText);
                    break;

                case -3: // Account Locked
                case -2: // Credentials are NOT valid
                    // A missing numeric value gives 0 seconds, and the int cast truncates
                    // fractions, so 59.9 becomes 59.
                    var seconds = Convert.ToDouble(result.ReturnedNumericValue ?? 0);
                    StartLockoutTimer((int)seconds);
                    break;

                case -4: // Temporary Password Session
                    // Clears the secret fields before switching to PUK mode, so the PUK field
                    // starts empty.
                    Password = string.Empty;
                    Puk = string.Empty;
                    IsPukMode = true;
                    await _alertService.ShowWarningSnackbar(Language.UI_PukRequiredText);
                    break;

                case -6: // Account Suspended
                    Password = string.Empty;
                    await _alertService.ShowWarningSnackbar(Language.UI_AccountSuspendedText);
                    break;

                case ReturnCode.SMS_FAILURE: // SMS error
                    await _alertService.ShowWarningSnackbar(Language.DATABASE_SMS_ERROR);
                    break;

                default:
                    await _alertService.ShowErrorSnackbar(Language.UI_ErrorUnexpectedText);
                    break;
            }
        }
        finally
        {
            IsBusy = false;
            Tracer.Log(LogLevel.Normal, LogCategory.Connectivity, _logContext, "Login Command Execution END");
        }
    }

    private async Task CheckPukAsync()
    {
        var result = await _loginService.CheckPuk("00000000-0000-0000-0000-000000000000", Username ?? string.Empty, Puk);
        Tracer.Log(LogLevel.Verbose, LogCategory.WebService, _logContext, $"CheckPuk response. RetCode: {result.RetCode} ({result.RetCodeConstant})");

        // Tech error (network, CriticalRetry, serialization)
        if (await _errorHandler.HandleTechnicalErrorAsync(result))
            return;

        switch (result.RetCode)
        {
            case ReturnCode.OPERATION_OK: // PUK Valid
                var user = result.Data;
                // A success with no user or no UniqueId is shown as a critical error, and the
                // session is left unchanged.
                if (user is null || string.IsNullOrEmpty(user.UniqueId))
                {
                    await _alertService.ShowErrorSnackbar(Language.ERROR_SERVICE_CRITICAL);
                    break;
                }

                _sessionService.UniqueId = user.UniqueId;
                // Takes the first two characters of CultureCode, so "fr-FR" gives "fr"; a null or
                // shorter code falls back to "en".
                _sessionService.SmsLang = user.CultureCode is { Length: >= 2 } c ? c[..2] : "en";
                _sessionService.NavigationCaller = "VP";
                Puk = string.Empty; // Clear for security upon success

                if (Shell.Current != null)
                    await Shell.Current.GoToAsync("///OtpValidation");
                break;

            case 0: // PUK not valid
            case -1: // Not found
                // Clearing Puk runs OnPukChanged, which refreshes IsPukLocalValid for the empty
                // field.
                Puk = string.Empty;
                await _alertService.ShowWarningSnackbar(Language.UI_PukNotValidText);
                break;

            case -3: // Account Locked
            case -2: // PUK NOT valid
                Puk = string.Empty;
                StartLockoutTimer((int)Convert.ToDouble(result.ReturnedNumericValue ?? 0));
                break;

            case -429: // Too many SMS
                await _alertService.ShowWarningSnackbar(Language.UI_RecoveryTooSoonText);
                break;

            case ReturnCode.SMS_FAILURE: // SMS error
                await _alertService.ShowWarningSnackbar(Language.DATABASE_SMS_ERROR);
                break;

            default:
                await _alertService.ShowErrorSnackbar(Language.UI_ErrorUnexpectedText);
                break;
        }
    }

    private void StartLockoutTimer(int seconds)
    {
        IsLockoutActive = true;

        // Stops any running countdown so two timers never tick at once; the new timer uses its own
        // captured counter.
        _lockoutTimer?.Stop();
        // Needs a running MAUI application; because of the null-forgiving operator, a null
        // Application.Current throws here.
        _lockoutTimer = Microsoft.Maui.Controls.Application.Current!.Dispatcher.CreateTimer();
        _lockoutTimer.Interval = TimeSpan.FromSeconds(1);

        int remaining = seconds;
        // Shows the full value at once, since the first Tick arrives only after one second.
        UpdateLockoutTimerDisplay(remaining);

        _lockoutTimer.Tick += (s, e) =>
        {
            remaining--;
            // With seconds of 0 the display reads "00:00" until the first tick drives remaining to
            // -1 and ends the lockout. Clearing IsLockoutActive re-enables the command.
            if (remaining <= 0)
            {
                _lockoutTimer!.Stop();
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
        // Hours appear only from one hour up: 3725 seconds gives "01:02:05" and 125 seconds gives
        // "02:05".
        LockoutTimerDisplay = ts.TotalHours >= 1
            ? $"{(int)ts.TotalHours:D2}:{ts.Minutes:D2}:{ts.Seconds:D2}"
            : $"{ts.Minutes:D2}:{ts.Seconds:D2}";
    }

    [RelayCommand]
    async Task GoToCreateUserAsync()
    {
        if (Shell.Current != null)
            await Shell.Current.GoToAsync("//Registration");
    }

    [RelayCommand]
    void BackToLogin()
    {
        // Clear PUK-mode values for security and UX consistency.
        Puk = string.Empty;
        Password = string.Empty;
        // Turning PUK mode off brings back the create-account link and the login button text
        // through the IsPukMode notifications.
        IsPukMode = false;
    }

    public void ResetForm()
    {
        // Stops the countdown first so it no longer updates the display after the reset. IsBusy is
        // left as it is.
        _lockoutTimer?.Stop();
        Username = string.Empty;
        Password = string.Empty;
        Puk = string.Empty;
        IsPukMode = false;
        IsLockoutActive = false;
        LockoutTimerDisplay = string.Empty;
    }

    /// <summary>
    /// Rewriting Puk re-enters this hook with the formatted text. FormatPuk returns its own output
    /// unchanged, so that second call takes the else branch and raises IsPukLocalValid once. A null
    /// value becomes an empty string the same way.
    /// </summary>
    partial void OnPukChanged(string value)
    {
        var formatted = FormatPuk(value);
        if (formatted != value)
        {
            Puk = formatted;
        }
        else
        {
            OnPropertyChanged(nameof(IsPukLocalValid));
        }
    }

    partial void OnUsernameChanged(string value) => OnPropertyChanged(nameof(IsUsernameLocalValid));
    partial void OnPasswordChanged(string value) => OnPropertyChanged(nameof(IsPasswordLocalValid));
    /// <summary>
    /// These three values feed CanLogin, so each change makes the command query it again.
    /// </summary>
    partial void OnIsBusyChanged(bool value) => LoginCommand.NotifyCanExecuteChanged();
    partial void OnIsFormValidChanged(bool value) => LoginCommand.NotifyCanExecuteChanged();
    partial void OnIsLockoutActiveChanged(bool value) => LoginCommand.NotifyCanExecuteChanged();
    #endregion // Methods
}

/*
 * Backs a registration form made of a username, a password with its confirmation, a country code
 * and a mobile number. Each edit to the username, mobile or either password field starts an 800 ms
 * debounce on a background task. When the delay ends, a username or mobile check runs on the main
 * thread and asks the login service whether the value is available, while password edits only warn
 * about a mismatch. Sequence counters drop replies that arrive after a newer check has started,
 * and IsFormValid, combining local format rules with both availability flags, gates
 * RegistrationCommand. A skip flag set before leaving for the coupon or country picker pages is
 * read once through ConsumeSkipNextReset, so the form can be kept instead of cleared by ResetForm.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using LannoTro.Core.Messages;
using LannoTro.Services;
using ObleVex.Core.Languages;
using ObleVex.Core.Services;
using ObleVex.Core.Models;

namespace LannoTro.ViewModels
{
    public partial class RegistrationViewModel : ObservableObject
    {
        private const string LogCtx = "RegistrationViewModel";
        private readonly ILoginService _loginService;
        private readonly ISessionService _sessionService;
        private readonly ICountriesInfoService _countriesInfoService;
        private readonly IAlertService _alertService;
        private readonly IServiceErrorHandler _errorHandler;

        /// <summary>
        /// Each debounce stream has its own token source, and every new edit cancels the previous
        /// one, so only the last edit made within 800 ms reaches its check.
        /// </summary>
        private CancellationTokenSource? _comparisonCts;
        private CancellationTokenSource? _usernameCts;
        private CancellationTokenSource? _mobileCts;

        // --- PARAMÈTRES DE NAVIGATION & NETTOYAGE  ---
        private bool _skipNextFormReset = false;

        // --- GARDE DE CHANGEMENT DE PAGE  ---
        private bool _isAskingCoupon = false;

        // --- VERROU DE SÉQUENCE POUR LE NUMÉRO DE MOBILE  ---
        private int _mobileCheckSequence = 0;
        /// <summary>
        /// This counter and the mobile one are incremented when a check starts; a check compares
        /// its captured number after each await and changes nothing if a newer check has begun.
        /// </summary>
        private int _usernameCheckSequence = 0;

        /// <summary>
        /// The constructor puts the placeholder with Id 0 at index 0 and the cached countries after
        /// it, sorted by PrefixCode; the constructor and ResetForm select index 0.
        /// </summary>
        public ObservableCollection<CountrySelection> CountryCodes { get; } = new();

        /// <summary>
        /// The generated property setters call these hooks after a value changes; both password
        /// hooks pass the current pair into one shared comparison debounce.
        /// </summary>
        partial void OnUsernameChanged(string value) => HandleUsernameDebounce(value);

        partial void OnPasswordChanged(string value) => HandlePasswordComparisonDebounce(value, ConfirmationPassword);

        partial void OnConfirmationPasswordChanged(string value) => HandlePasswordComparisonDebounce(Password, value);

        partial void OnMobileChanged(string value) => HandleMobileDebounce(value);

        /// <summary>
        /// The mobile check re-runs when the country changes, because prefix rules and the full
        /// number sent to the server depend on it; numbers shorter than nine characters are left
        /// alone.
        /// </summary>
        partial void OnSelectedCountryCodeChanged(CountrySelection value)
        {
            if (!string.IsNullOrWhiteSpace(Mobile) && Mobile.Length >= 9)
            {
                // Posting to the main thread queues the command, so it runs after the current
                // property-change notifications finish.
                MainThread.BeginInvokeOnMainThread(() => CheckMobileNumberWhileFocusedCommand.Execute(null));
            }
        }

        /// <summary>
        /// This starts true so the form is not blocked before any server reply; only a reply with
        /// RetCode 0 sets it false.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsFormValid))]
        [NotifyCanExecuteChangedFor(nameof(RegistrationCommand))]
        bool isUsernameValidInDb = true;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsFormValid))]
        [NotifyCanExecuteChangedFor(nameof(RegistrationCommand))]
        bool isMobileNumberValidInDb = true;

        [ObservableProperty]
        bool isBusy = false;

        /// <summary>
        /// The placeholder has Id 0, so a country counts as selected only when its Id is positive.
        /// </summary>
        public bool IsCountryCodeSelected => SelectedCountryCode != null && SelectedCountryCode.Id > 0;
        public bool IsFormValid => ValidateForm();
        /// <summary>
        /// Usernames and both passwords need 4 to 64 ASCII letters or digits; "abc1" passes, while
        /// "ab_1" fails on the underscore and "abc" fails on length.
        /// </summary>
        public bool IsUsernameLocalValid => !string.IsNullOrWhiteSpace(Username) && Username.Length >= 4 && Username.Length <= 64 && System.Text.RegularExpressions.Regex.IsMatch(Username, @"^[a-zA-Z0-9]+$");
        public bool IsPasswordLocalValid => !string.IsNullOrWhiteSpace(Password) && Password.Length >= 4 && Password.Length <= 64 && System.Text.RegularExpressions.Regex.IsMatch(Password, @"^[a-zA-Z0-9]+$");
        public bool IsConfirmationPasswordLocalValid => !string.IsNullOrWhiteSpace(ConfirmationPassword) && ConfirmationPassword.Length >= 4 && ConfirmationPassword.Length <= 64 && System.Text.RegularExpressions.Regex.IsMatch(ConfirmationPassword, @"^[a-zA-Z0-9]+$");
        /// <summary>
        /// The comparison is ordinal and case-sensitive, so "Abcd" and "abcd" do not match.
        /// </summary>
        public bool IsPasswordMatching => !string.IsNullOrEmpty(Password) && !string.IsNullOrEmpty(ConfirmationPassword) && Password == ConfirmationPassword;
        public bool IsMobileLocalValid => CheckMobileNumberLogic();

        public RegistrationViewModel(
            ILoginService loginService,
            ISessionService sessionService,
            ICountriesInfoService countriesInfoService,
            IAlertService alertService,
            IServiceErrorHandler errorHandler)
        {
            _loginService = loginService;
            _sessionService = sessionService;
            _countriesInfoService = countriesInfoService;
            _alertService = alertService;
            _errorHandler = errorHandler;

            _sessionService.NavigationCaller = "RP";
            CountryCodes = new ObservableCollection<CountrySelection>
            {
                new CountrySelection { Id = 0, PrefixCode = Language.UI_CountryCodePickerSelectorText }
            };

            // With a null cache only the placeholder remains, so IsCountryCodeSelected stays false
            // unless a CountrySelectedMessage supplies a country.
            if (_sessionService.CachedCountries != null)
            {
                foreach (var country in _sessionService.CachedCountries.Select(CountrySelection.FromCountry).OrderBy(c => c.PrefixCode))
                {
                    CountryCodes.Add(country);
                }
            }

            // Toujours initialiser SelectedCountryCode (le placeholder si le cache est vide)
            SelectedCountryCode = CountryCodes[0];

            // The picker page sends its choice through the messenger; assigning the property runs
            // OnSelectedCountryCodeChanged and the dependent notifications, and the weak
            // registration does not keep this view model alive.
            WeakReferenceMessenger.Default.Register<CountrySelectedMessage>(this, (recipient, message) =>
            {
                SelectedCountryCode = message.Value;
            });

            // When the flow moves forward the skip flag is cleared, so the next
            // ConsumeSkipNextReset returns false.
            WeakReferenceMessenger.Default.Register<RegistrationFlowAdvancedMessage>(this, (recipient, message) =>
            {
                _skipNextFormReset = false;
            });
        }

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsFormValid), nameof(IsPasswordLocalValid), nameof(IsPasswordMatching))]
        [NotifyCanExecuteChangedFor(nameof(RegistrationCommand))]
        string password = string.Empty;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsFormValid), nameof(IsConfirmationPasswordLocalValid), nameof(IsPasswordMatching))]
        [NotifyCanExecuteChangedFor(nameof(RegistrationCommand))]
        string confirmationPassword = string.Empty;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsCountryCodeSelected), nameof(IsMobileLocalValid), nameof(IsFormValid))]
        [NotifyCanExecuteChangedFor(nameof(RegistrationCommand))]
        CountrySelection selectedCountryCode;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsFormValid), nameof(IsUsernameLocalValid))]
        [NotifyCanExecuteChangedFor(nameof(RegistrationCommand))]
        string username = string.Empty;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsFormValid), nameof(IsMobileLocalValid))]
        [NotifyCanExecuteChangedFor(nameof(RegistrationCommand))]
        string mobile = string.Empty;

        /// <summary>
        /// All eight conditions must hold. The two server flags default to true, so a value the
        /// server has not checked yet does not block the command by itself.
        /// </summary>
        private bool ValidateForm() =>
            IsUsernameLocalValid && IsUsernameValidInDb &&
            IsPasswordLocalValid && IsConfirmationPasswordLocalValid && IsPasswordMatching &&
            IsMobileLocalValid && IsMobileNumberValidInDb && IsCountryCodeSelected;

        [RelayCommand]
        private async Task CheckUsernameWhileFocused()
        {
            // The counter is incremented before the early return, so a reply still in flight for
            // an older name is dropped even when the new name is too short to check.
            int sequence = ++_usernameCheckSequence;

            // An empty or short name skips the server and clears any earlier "taken" result;
            // IsUsernameLocalValid reports the format problem on its own.
            if (string.IsNullOrWhiteSpace(Username) || Username.Length < 4)
            {
                IsUsernameValidInDb = true;
                return;
            }

            var result = await _loginService.CheckUsernameAvailability("00000000-0000-0000-0000-000000000000", Username);

            // A reply for an earlier username is dropped, as for the mobile number.
            if (sequence != _usernameCheckSequence) return;

            // When the handler reports a technical error, the flag is set back to true, so a
            // failed call does not keep the command disabled.
            if (await _errorHandler.HandleTechnicalErrorAsync(result))
            {
                IsUsernameValidInDb = true;
                return;
            }

            // A RetCode of 0 marks the name invalid; any other code, such as 1, marks it valid.
            IsUsernameValidInDb = (result.RetCode != 0);

            if (!IsUsernameValidInDb)
            {
                await _alertService.ShowWarningSnackbar(Language.DATABASE_USERNAME_INVALID, null, null, 15);
            }
        }

        [RelayCommand]
        private async Task CheckMobileNumberWhileFocused()
        {
            // --- CRÉATION D'UN NUMÉRO DE SÉQUENCE ---
            int sequence = ++_mobileCheckSequence;

            // The warning is awaited before the state is written, so a newer check may start in
            // between; each write after an await is therefore guarded by the sequence number.
            if (SelectedCountryCode.Id <= 0)
            {
                await _alertService.ShowWarningSnackbar(Language.UI_InternationalPhoneCodeNotSelectedText, null, null, 15);
                if (sequence == _mobileCheckSequence) IsMobileNumberValidInDb = false;
                return;
            }

            // With fewer than nine characters there is no server call and no warning.
            if (string.IsNullOrWhiteSpace(Mobile) || Mobile.Length < 9)
            {
                if (sequence == _mobileCheckSequence) IsMobileNumberValidInDb = true;
                return;
            }

            // A bad format only shows a warning and leaves the server flag true, because
            // IsMobileLocalValid alone already keeps the form invalid.
            if (!IsMobileLocalValid)
            {
                await _alertService.ShowWarningSnackbar(Language.UI_MobileNumberFormatInvalidText, null, null, 15);
                if (sequence == _mobileCheckSequence) IsMobileNumberValidInDb = true;
                return;
            }

            // The number sent is the country's InternationalCode followed directly by the local
            // digits, with no separator.
            var result = await _loginService.CheckMobileNumberAvailability("00000000-0000-0000-0000-000000000000", SelectedCountryCode.InternationalCode + Mobile);

            // --- VÉRIFICATION DE SÉQUENCE AVANT DE METTRE À JOUR L'ÉTAT GRAPHIQUE ---
            if (sequence != _mobileCheckSequence) return;

            if (await _errorHandler.HandleTechnicalErrorAsync(result))
            {
                IsMobileNumberValidInDb = true;
                return;
            }

            // Here, as for the username, RetCode 0 marks the number as taken and any other code as
            // available.
            IsMobileNumberValidInDb = (result.RetCode != 0);

            if (!IsMobileNumberValidInDb)
            {
                await _alertService.ShowWarningSnackbar(Language.DATABASE_MOBILE_NUMBER_INVALID, null, null, 15);
            }
        }

        /// <summary>
        /// The pair is captured when the hook fires. After 800 ms a warning appears only if the
        /// confirmation is not empty, differs from the password and passes the local format rules.
        /// </summary>
        private void HandlePasswordComparisonDebounce(string pwd, string confirm)
        {
            // Cancelling the previous source makes its pending Task.Delay throw
            // OperationCanceledException, which the catch swallows, so only the latest pair is
            // compared.
            _comparisonCts?.Cancel();
            _comparisonCts = new CancellationTokenSource();
            var token = _comparisonCts.Token;

            _ = Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(800, token);

                    if (token.IsCancellationRequested) return;

                    if (!string.IsNullOrEmpty(confirm) && pwd != confirm && IsConfirmationPasswordLocalValid)
                    {
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            await _alertService.ShowWarningSnackbar(Language.UI_PasswordComparisonMismatchText, null, null, 15);
                        });
                    }
                }
                catch (OperationCanceledException) { }
            }, token);
        }

        /// <summary>
        /// Typing "a", "ab", "abc" and "abcd" quickly cancels the first three delays, so only
        /// "abcd" triggers one availability check, which runs on the main thread where its property
        /// changes are raised.
        /// </summary>
        private void HandleUsernameDebounce(string value)
        {
            _usernameCts?.Cancel();
            _usernameCts = new CancellationTokenSource();
            var token = _usernameCts.Token;

            _ = Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(800, token);

                    if (!token.IsCancellationRequested && value.Length >= 4)
                    {
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            await CheckUsernameWhileFocused();
                        });
                    }
                }
                catch (OperationCanceledException)
                {
                }
            }, token);
        }

        /// <summary>
        /// This works like the username debounce but needs at least nine characters; each keystroke
        /// restarts the 800 ms wait.
        /// </summary>
        private void HandleMobileDebounce(string value)
        {
            _mobileCts?.Cancel();
            _mobileCts = new CancellationTokenSource();
            var token = _mobileCts.Token;

            _ = Task.Run(async () =>
            {
                try
                {
                    await Task.Delay(800, token);

                    if (!token.IsCancellationRequested && value.Length >= 9)
                    {
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            await CheckMobileNumberWhileFocused();
                        });
                    }
                }
                catch (OperationCanceledException)
                {
                }
            }, token);
        }

        /// <summary>
        /// The number must have 9 to 12 digits, so spaces, '+' and dashes fail. With MobilePrefixes
        /// "6, 7", the split and trim give "6" and "7", so "612345678" passes and "512345678"
        /// fails.
        /// </summary>
        private bool CheckMobileNumberLogic()
        {
            if (SelectedCountryCode == null || string.IsNullOrWhiteSpace(Mobile)) return false;
            if (Mobile.Length < 9 || Mobile.Length > 12 || !Mobile.All(char.IsDigit)) return false;

            string cleanedMobile = Mobile.Trim();

            // A country without a prefix list accepts any number of 9 to 12 digits.
            if (string.IsNullOrWhiteSpace(SelectedCountryCode.MobilePrefixes)) return true;

            var prefixes = SelectedCountryCode.MobilePrefixes.Split(',', StringSplitOptions.RemoveEmptyEntries)
                                                             .Select(p => p.Trim());

            return prefixes.Any(prefix => cleanedMobile.StartsWith(prefix));
        }

        /// <summary>
        /// The command can run only while IsFormValid holds, and every form property raises a
        /// re-evaluation when it changes.
        /// </summary>
        [RelayCommand(CanExecute = nameof(IsFormValid))]
        public async Task Registration()
        {
            // The guard stops a second tap from opening a second coupon prompt while the first is
            // still awaited; the finally block clears it even if navigation throws.
            if (Shell.Current == null || _isAskingCoupon) return;

            _isAskingCoupon = true;

            try
            {
                // The result is true when the Yes button is chosen.
                bool hasCoupon = await Shell.Current.DisplayAlertAsync(
                    Language.UI_CouponQuestionTitleText,
                    Language.UI_CouponQuestionText,
                    Language.UI_YesNormalText,
                    Language.UI_NoNormalText);

                // Both destinations receive the same values as Shell navigation parameters, with
                // the mobile number trimmed.
                var navParams = new Dictionary<string, object>
                {
                    ["Username"] = this.Username,
                    ["Password"] = this.Password,
                    ["SelectedCountryCode"] = this.SelectedCountryCode,
                    ["Mobile"] = this.Mobile.Trim()
                };

                if (hasCoupon)
                {
                    // The flag is set only on the coupon path, so the next ConsumeSkipNextReset
                    // returns true; the other path leaves it unchanged.
                    _skipNextFormReset = true;
                    await Shell.Current.GoToAsync("CouponEntry", navParams);
                }
                else
                {
                    await Shell.Current.GoToAsync("EndUserInformations", navParams);
                }
            }
            finally
            {
                _isAskingCoupon = false;
            }
        }

        [RelayCommand]
        public async Task Abandon()
        {
            if (Shell.Current != null)
            {
                // The "//" prefix makes this an absolute Shell route to the login page.
                await Shell.Current.GoToAsync("//Login");
            }
        }

        [RelayCommand]
        private async Task OpenCountryPicker()
        {
            // The flag is set before navigating, so the next ConsumeSkipNextReset call returns
            // true after the picker round trip.
            _skipNextFormReset = true;

            if (Shell.Current != null)
            {
                // The picker gets a new collection without the placeholder, and its choice comes
                // back through CountrySelectedMessage.
                var navParams = new Dictionary<string, object>
                {
                    ["Countries"] = new ObservableCollection<CountrySelection>(this.CountryCodes.Where(c => c.Id > 0))
                };
                await Shell.Current.GoToAsync("CountryPicker", navParams);
            }
        }

        /// <summary>
        /// This is a one-shot read: it returns true once after the flag is set and clears it, so a
        /// second call returns false.
        /// </summary>
        public bool ConsumeSkipNextReset()
        {
            if (_skipNextFormReset)
            {
                _skipNextFormReset = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each assignment goes through the generated setters, so the change hooks and debounces
        /// fire; the empty values finish without any server call or warning.
        /// </summary>
        public void ResetForm()
        {
            Username = string.Empty;
            Password = string.Empty;
            ConfirmationPassword = string.Empty;
            // The mobile number is cleared before the country changes, so the country hook sees an
            // empty number and starts no mobile check.
            Mobile = string.Empty;
            SelectedCountryCode = CountryCodes[0];
            // The server flags are set back to true last, so stale "taken" results do not disable
            // the command on an empty form.
            IsUsernameValidInDb = true;
            IsMobileNumberValidInDb = true;
        }
    }
}

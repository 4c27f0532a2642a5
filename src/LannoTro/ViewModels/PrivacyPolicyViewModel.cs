/*
 * Receives registration data as Shell query parameters and submits it once the user accepts the
 * privacy policy. Continue sends the data through SetUser. A technical error hands control to the
 * error handler. Otherwise the method branches on the return code: success stores session values
 * and moves to OTP validation, while other codes show a snackbar and may redirect to registration
 * or login. Abandon clears the session's identifier and caller, then returns to login.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using ObleVex.Core.Languages;
using ObleVex.Core.Models;
using ObleVex.Core.Models.Responses;
using ObleVex.Core.Services;
using LannoTro.Services;

namespace LannoTro.ViewModels
{
    [QueryProperty(nameof(Username), "Username")]
    [QueryProperty(nameof(Password), "Password")]
    [QueryProperty(nameof(SelectedCountryCode), "SelectedCountryCode")]
    [QueryProperty(nameof(Mobile), "Mobile")]
    [QueryProperty(nameof(Coupon), "Coupon")]
    public partial class PrivacyPolicyViewModel : ObservableObject, IDefaultActionViewModel
    {
        /// <summary>
        /// Sent as the unique id when registering through SetUser. It is also the fallback when the
        /// service returns no id, and the reset value in Abandon.
        /// </summary>
        private const string EmptyUniqueId = "00000000-0000-0000-0000-000000000000";

        private readonly ILoginService _loginService;
        private readonly ISessionService _sessionService;
        private readonly IAlertService _alertService;
        private readonly IServiceErrorHandler _errorHandler;

        [ObservableProperty]
        private string username = string.Empty;

        [ObservableProperty]
        private string password = string.Empty;

        [ObservableProperty]
        private CountrySelection? selectedCountryCode;

        [ObservableProperty]
        private string mobile = string.Empty;

        [ObservableProperty]
        private string coupon = string.Empty;

        /// <summary>
        /// Changing this flag re-evaluates ContinueCommand's CanExecute, so the command is disabled
        /// until the policy is accepted.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(ContinueCommand))]
        private bool privacyAccepted;

        [ObservableProperty]
        private bool isBusy;

        public PrivacyPolicyViewModel(ILoginService loginService, ISessionService sessionService, IAlertService alertService, IServiceErrorHandler errorHandler)
        {
            _loginService = loginService;
            _sessionService = sessionService;
            _alertService = alertService;
            _errorHandler = errorHandler;
        }

        /// <summary>
        /// Exposes ContinueCommand as the default action through IDefaultActionViewModel.
        /// </summary>
        public ICommand DefaultActionCommand => ContinueCommand;

        [RelayCommand(CanExecute = nameof(PrivacyAccepted))]
        private async Task Continue()
        {
            // Without a country there is no Id or CultureCode to send, so the command does nothing
            // and IsBusy is never set.
            if (SelectedCountryCode == null)
            {
                return;
            }

            IsBusy = true;
            try
            {
                // A blank or whitespace-only coupon is sent as null instead of an empty string.
                var result = await _loginService.SetUser(
                    EmptyUniqueId,
                    Username,
                    Password,
                    SelectedCountryCode.Id,
                    SelectedCountryCode.CultureCode,
                    Mobile,
                    string.IsNullOrWhiteSpace(Coupon) ? null : Coupon);

                // When the handler reports that it dealt with a technical error, no return-code
                // branch runs, but the finally block still clears IsBusy.
                if (await _errorHandler.HandleTechnicalErrorAsync(result))
                {
                    return;
                }

                switch (result.RetCode)
                {
                    case ReturnCode.OPERATION_OK:
                        // The returned text value becomes the session's unique id, falling back to
                        // EmptyUniqueId when it is null.
                        _sessionService.UniqueId = result.ReturnedTextValue ?? EmptyUniqueId;
                        // The country's culture code sets the SMS language, with "en" used when
                        // the code is null.
                        _sessionService.SmsLang = SelectedCountryCode.CultureCode ?? "en";
                        _sessionService.NavigationCaller = "RP";
                        if (Shell.Current != null)
                        {
                            await Shell.Current.GoToAsync("//OtpValidation");
                        }
                        break;

                    case ReturnCode.SMS_FAILURE:
                    // -1 is handled exactly like SMS_FAILURE: a warning is shown and the user
                    // stays on this page.
                    case -1:
                        await _alertService.ShowWarningSnackbar(Language.DATABASE_SMS_ERROR, null, null, 15);
                        break;

                    case -2:
                        await _alertService.ShowWarningSnackbar(Language.DATABASE_USER_ALREADY_EXISTS, null, null, 15);
                        break;

                    // All three of these codes show the coupon-no-longer-valid warning and send
                    // the user back to Registration to change the coupon.
                    case -8:
                    case -7:
                    case -6:
                        await _alertService.ShowWarningSnackbar(Language.UI_CouponNoLongerValidText, null, null, 15);
                        if (Shell.Current != null)
                        {
                            await Shell.Current.GoToAsync("//Registration");
                        }
                        break;

                    // Any other code, success excepted, shows an error snackbar and returns to
                    // Login.
                    default:
                        await _alertService.ShowErrorSnackbar(Language.UI_ErrorUnexpectedText, null, null, 30);
                        if (Shell.Current != null)
                        {
                            await Shell.Current.GoToAsync("//Login");
                        }
                        break;
                }
            }
            finally
            {
                // Runs on every path out of the try, including technical-error returns and
                // exceptions, so the busy state never stays stuck.
                IsBusy = false;
            }
        }

        [RelayCommand]
        public async Task Abandon()
        {
            // Resets the identifier and the navigation caller before leaving, so no registration
            // state from this flow remains in the session.
            _sessionService.UniqueId = EmptyUniqueId;
            _sessionService.NavigationCaller = string.Empty;
            if (Shell.Current != null)
            {
                await Shell.Current.GoToAsync("//Login");
            }
        }
    }
}

/*
 * Holds the registration data that arrives as Shell query parameters. Once the terms are accepted,
 * it forwards the same five values under the same keys to the PrivacyPolicy route. Abandoning
 * instead clears the session's UniqueId and NavigationCaller and jumps to the Login route. The
 * TermsAccepted flag gates the continue command, so the view has to bind its checkbox to that flag
 * for the button to enable.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Models;
using ObleVex.Core.Services;

namespace LannoTro.ViewModels
{
    /// <summary>
    /// Terms of use step of the registration, between the registration form (or the coupon
    /// entry) and the privacy policy: it holds the registration data the previous step passed and
    /// hands it on to the privacy policy once the terms are accepted.
    /// </summary>
    [QueryProperty(nameof(Username), "Username")]
    [QueryProperty(nameof(Password), "Password")]
    [QueryProperty(nameof(SelectedCountryCode), "SelectedCountryCode")]
    [QueryProperty(nameof(Mobile), "Mobile")]
    [QueryProperty(nameof(Coupon), "Coupon")]
    public partial class EndUserInformationsViewModel : ObservableObject
    {
        private const string LogCtx = nameof(EndUserInformationsViewModel);
        private const string EmptyUniqueId = "00000000-0000-0000-0000-000000000000";

        private readonly ISessionService _sessionService;

        /// <summary>
        /// The properties generated from these fields are the targets of the QueryProperty
        /// attributes by nameof, so renaming a field also changes which property a query key fills.
        /// </summary>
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
        /// The notify attribute makes ContinueCommand re-check its CanExecute each time this flag
        /// changes.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(ContinueCommand))]
        private bool termsAccepted;

        public EndUserInformationsViewModel(ISessionService sessionService)
        {
            _sessionService = sessionService;
        }

        [RelayCommand(CanExecute = nameof(TermsAccepted))]
        private async Task Continue()
        {
            Tracer.Log(LogLevel.Debug, LogCategory.UI, LogCtx, "Terms accepted, continuing to the privacy policy");
            if (Shell.Current != null)
            {
                // These keys must match the query names the privacy policy step reads.
                // SelectedCountryCode goes into the dictionary as it is, null included, because of
                // the null-forgiving operator.
                await Shell.Current.GoToAsync("PrivacyPolicy", new Dictionary<string, object>
                {
                    ["Username"] = Username,
                    ["Password"] = Password,
                    ["SelectedCountryCode"] = SelectedCountryCode!,
                    ["Mobile"] = Mobile,
                    ["Coupon"] = Coupon
                });
            }
        }

        [RelayCommand]
        public async Task Abandon()
        {
            // Both session values are reset before navigating. The "//" route is absolute, so it
            // replaces the navigation stack rather than pushing Login on top of it.
            _sessionService.UniqueId = EmptyUniqueId;
            _sessionService.NavigationCaller = string.Empty;
            if (Shell.Current != null)
            {
                await Shell.Current.GoToAsync("//Login");
            }
        }
    }
}

/*
 * Builds the app's Shell. Page content is created lazily from the service container, secondary
 * pages get named routes, and the flyout is switched on or off from the navigation-chrome state.
 * Changes from the chrome service, the alerts count service and the localization manager all lead
 * to two UI updates. UpdateFlyoutState sets the flyout behaviour, item visibility and footers, and
 * UpdateAlertsFlyoutTitle rebuilds the alerts title. The _wasPostLogin field carries state between
 * flyout updates, so an alerts refresh starts on entering the post-login phase rather than on
 * every chrome change.
 */
using System;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using ObleVex.Core.Languages;
using ObleVex.Core.Services;
using LannoTro.Services;
using LannoTro.Views;

namespace LannoTro
{
    public partial class AppShell : Shell
    {
        private readonly INavigationChromeService _navigationChrome;
        private readonly IAuthSessionService _authSessionService;

        private readonly IAlertsCountService _alertsCountService;
        /// <summary>
        /// Holds the post-login flag seen at the previous UpdateFlyoutState call. It starts false,
        /// so the first call made while already post-login also triggers a refresh.
        /// </summary>
        private bool _wasPostLogin;

        public AppShell(INavigationChromeService navigationChrome, IAuthSessionService authSessionService, IAlertsCountService alertsCountService)
        {
            InitializeComponent();

            // Set up lazy templates: each page and its ViewModel are resolved from DI
            // when Shell needs the content, instead of constructing every page at startup.
            LoginContent.ContentTemplate = new DataTemplate(() => IPlatformApplication.Current!.Services.GetRequiredService<LoginView>());
            OtpValidationContent.ContentTemplate = new DataTemplate(() => IPlatformApplication.Current!.Services.GetRequiredService<OtpValidationView>());
            RegistrationContent.ContentTemplate = new DataTemplate(() => IPlatformApplication.Current!.Services.GetRequiredService<RegistrationView>());
            HomeContent.ContentTemplate = new DataTemplate(() => IPlatformApplication.Current!.Services.GetRequiredService<HomeView>());
            SettingsContent.ContentTemplate = new DataTemplate(() => IPlatformApplication.Current!.Services.GetRequiredService<SettingsView>());
            ProfileContent.ContentTemplate = new DataTemplate(() => IPlatformApplication.Current!.Services.GetRequiredService<ProfileView>());
            SearchContent.ContentTemplate = new DataTemplate(() => IPlatformApplication.Current!.Services.GetRequiredService<SearchView>());
            ArchiveContent.ContentTemplate = new DataTemplate(() => IPlatformApplication.Current!.Services.GetRequiredService<UploadView>());
            AlertsContent.ContentTemplate = new DataTemplate(() => IPlatformApplication.Current!.Services.GetRequiredService<AlertsView>());
            ConsumptionContent.ContentTemplate = new DataTemplate(() => IPlatformApplication.Current!.Services.GetRequiredService<ConsumptionView>());
            StatisticsContent.ContentTemplate = new DataTemplate(() => IPlatformApplication.Current!.Services.GetRequiredService<StatisticsView>());

            _navigationChrome = navigationChrome;
            _navigationChrome.ChromeChanged += OnChromeChanged;

            _authSessionService = authSessionService;

            // These pages have no Shell item of their own; navigating with GoToAsync and one of
            // these route names constructs the registered page type.
            Routing.RegisterRoute("CountryPicker", typeof(CountryPickerView));
            Routing.RegisterRoute("EndUserInformations", typeof(EndUserInformationsView));
            Routing.RegisterRoute("PrivacyPolicy", typeof(PrivacyPolicyView));
            Routing.RegisterRoute("ForcedResetPassword", typeof(ForcedResetPasswordView));
            Routing.RegisterRoute("ChangePassword", typeof(ChangePasswordView));
            Routing.RegisterRoute("ChangeMobileNumber", typeof(ChangeMobileNumberView));
            Routing.RegisterRoute("ResultsGrid", typeof(ResultsGridView));
            Routing.RegisterRoute("UploadFileGrid", typeof(UploadFileGridView));
            Routing.RegisterRoute("GlobalStatistics", typeof(GlobalStatisticsView));
            Routing.RegisterRoute("TrendsStatistics", typeof(TrendsStatisticsView));
            Routing.RegisterRoute("TagStatistics", typeof(TagStatisticsView));
            Routing.RegisterRoute("Account", typeof(AccountView));
            Routing.RegisterRoute("Coupon", typeof(CouponView));
            Routing.RegisterRoute("Level", typeof(LevelInfoView));
            Routing.RegisterRoute("CouponEntry", typeof(CouponEntryView));
            Routing.RegisterRoute("RecoveryCode", typeof(RecoveryCodeView));
            Routing.RegisterRoute("RequestPuk", typeof(RequestPukView));
            Routing.RegisterRoute("LostPhone", typeof(LostPhoneView));

            _alertsCountService = alertsCountService;
            // The title is set through MainThread because Changed is not assumed to be raised on
            // the UI thread.
            _alertsCountService.Changed += () =>
                MainThread.BeginInvokeOnMainThread(UpdateAlertsFlyoutTitle);
            // Any property change on the localization manager, such as a language switch, re-reads
            // the localized base title.
            LocalizationResourceManager.Instance.PropertyChanged += (_, _) => UpdateAlertsFlyoutTitle();

            // Initial sync: the constructor runs before any event fires, so the title and flyout
            // would otherwise keep their XAML defaults until the first change.
            UpdateAlertsFlyoutTitle();
            UpdateFlyoutState();
        }

        private void OnChromeChanged()
        {
            // The chrome service may fire from a background thread; the flyout
            // state must be updated on the UI thread.
            MainThread.BeginInvokeOnMainThread(UpdateFlyoutState);
        }

        private void UpdateFlyoutState()
        {
            // The flyout counts as post-login only while the bottom bar is hidden. For example,
            // IsPostLoginPhase true with ShowBottomBar true gives false, so the flyout is disabled
            // and its items and profile footer are hidden.
            bool isPostLogin = _navigationChrome.IsPostLoginPhase && !_navigationChrome.ShowBottomBar;

            // Refreshes only on the false-to-true transition of IsPostLoginPhase, not of
            // isPostLogin, so toggling the bottom bar never triggers it. The task is discarded so
            // the flyout update is not delayed.
            if (_navigationChrome.IsPostLoginPhase && !_wasPostLogin)
            {
                _ = _alertsCountService.RefreshAsync();
            }
            _wasPostLogin = _navigationChrome.IsPostLoginPhase;

            FlyoutBehavior = isPostLogin ? FlyoutBehavior.Flyout : FlyoutBehavior.Disabled;

            SetFlyoutItemIsVisible(StatisticsItem, isPostLogin);
            SetFlyoutItemIsVisible(ConsumptionItem, isPostLogin);
            SetFlyoutItemIsVisible(AlertsItem, isPostLogin);
            SetFlyoutItemIsVisible(ArchiveItem, isPostLogin);
            SetFlyoutItemIsVisible(SearchItem, isPostLogin);

            ProfileFooter.IsVisible = isPostLogin;

            // The logout footer and its separator show only on the desktop idiom while the flyout
            // is active.
            bool showPcLogout = isPostLogin && DeviceInfo.Idiom == DeviceIdiom.Desktop;
            LogoutSeparator.IsVisible = showPcLogout;
            LogoutFooter.IsVisible = showPcLogout;
        }

        // A red emoji dot marks pending alerts in the flyout title.
        private void UpdateAlertsFlyoutTitle()
        {
            var baseTitle = LocalizationResourceManager.Instance["UI_AlertsText"];
            AlertsItem.Title = _alertsCountService.HasAlerts ? $"{baseTitle} 🔴" : baseTitle;
        }

        private async void OnProfileFooterTapped(object? sender, TappedEventArgs e)
        {
            // The leading // makes the route absolute, switching to the Profile content instead of
            // pushing a page.
            await Shell.Current.GoToAsync("//Profile");
        }

        private async void OnLogoutFooterTapped(object? sender, TappedEventArgs e)
        {
            // Logout runs only when the user picks the yes button; choosing no leaves the session
            // as it is.
            if (await Shell.Current.DisplayAlertAsync(
                    Language.UI_LogoutConfirmTitle,
                    Language.UI_LogoutConfirmText,
                    Language.UI_YesUpperText,
                    Language.UI_NoUpperText))
            {
                await _authSessionService.LogoutAsync(true);
            }
        }
    }
}

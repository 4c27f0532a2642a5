/*
 * Drives the account features through the running app. Each test signs in a freshly registered
 * account, moves between pages by shell routes or view-model commands, and checks what the pages
 * show against the server Store's record of that user. All tests share the one AppFixture of the
 * "app" collection, so app state carries over from test to test. That is why each test ends on the
 * Login page, by LogOutAsync or, after deletion, by the app itself, and why the settings test
 * restores what it changed.
 */
using CommunityToolkit.Mvvm.Messaging;
using LannoTro.Controls;
using LannoTro.Core.Messages;
using LannoTro.Services;
using LannoTro.ViewModels;
using LannoTro.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using ObleVex.Core.Models;
using ObleVex.Core.Services;
using Xunit;
using static ObleVex.Tests.AppFixture;

namespace ObleVex.Tests;

/// <summary>The account jobs (issue 11), each from sign-in against the server replacement.</summary>
[Collection("app")]
public class AccountTests(AppFixture app)
{
    /// <summary>
    /// Read anew on every access, so Chrome, Kebab and the Field lookups always refer to the page
    /// on show at that moment, not the one shown when the test began.
    /// </summary>
    static Page Current => Shell.Current.CurrentPage;

    /// <summary>What AppContentPage puts around each page: top bar, bottom bar, kebab menu, overlays.</summary>
    static Grid Chrome => (Grid)((ContentPage)Current).Content;

    /// <summary>
    /// The menu items are the items source of the layout inside the chrome's first Border. Tests
    /// rely on their order: the first item opens Settings and the last opens About.
    /// </summary>
    static List<TopBarMenuItem> Kebab => (List<TopBarMenuItem>)BindableLayout.GetItemsSource((Layout)Chrome.Children.OfType<Border>().First().Content);

    async Task<(string User, string Password, ObleVexServer.User Server)> SignedInAsync()
    {
        var (user, password) = await app.SignInNewAsync();
        return (user, password, app.Store.UserByName(user)!);
    }

    [Fact]
    public async Task Home_ChromeReachesEverySection()
    {
        await SignedInAsync();
        Assert.IsType<HomeView>(Current);
        Assert.Equal(FlyoutBehavior.Flyout, Shell.Current.FlyoutBehavior); // desktop: the flyout, not the bottom bar

        // Each tab is found by RouteKey with Single, so a bar that lacks or repeats a route fails
        // here. Each pass leaves the shell on an absolute route such as "//Statistics", and the
        // next pass reads the bar of that new page.
        foreach (var route in new[] { "Statistics", "Consumption", "Alerts", "Upload", "Search" })
        {
            var item = Chrome.Children.OfType<BottomTabBarView>().Single().Items!.Single(i => i.RouteKey == route);
            item.Command!.Execute(null);
            await AppFixture.Until(() => Shell.Current.CurrentState.Location.OriginalString == "//" + route);
        }

        Chrome.Children.OfType<TopBarView>().Single().AvatarTappedCommand.Execute(null);
        await Shows<ProfileView>();

        Kebab[0].Command.Execute(null);
        await Shows<SettingsView>();

        Kebab[^1].Command.Execute(null); // About
        var about = Chrome.Children.OfType<AboutOverlay>().Single();
        Assert.True(about.IsVisible);
        // given is a deferred query, so GetItems runs again on each enumeration, by Assert.Equal
        // and again by ElementAt. The overlay must list the same values in the same order, read
        // from the second label of each row, and the fourth value must name the platform.
        var given = app.Services.GetServices<IAboutInfoProvider>().SelectMany(p => p.GetItems()).Select(i => i.Value);
        Assert.Equal(given, Field<VerticalStackLayout>(about, "ItemsLayout").Children.Cast<VerticalStackLayout>().Select(s => ((Label)s.Children[1]).Text));
        Assert.Contains(DeviceInfo.Current.Platform.ToString(), given.ElementAt(3));

        await app.LogOutAsync();
        Assert.Equal(FlyoutBehavior.Disabled, Shell.Current.FlyoutBehavior);
    }

    [Fact]
    public async Task Profile_OpensAccountInformation()
    {
        var (user, _, server) = await SignedInAsync();
        await Shell.Current.GoToAsync("//Profile");
        await Vm<ProfileViewModel>().NavigateToAccountInfoCommand.ExecuteAsync(null);
        await Shows<AccountView>();

        var account = Vm<AccountViewModel>();
        // The account data loads after the page appears, so the fields are read only once
        // IsDataLoaded is set. The phone display is "+39", a space, then the stored number.
        await AppFixture.Until(() => account.IsDataLoaded);
        Assert.Equal(user, account.Username);
        Assert.Equal("+39 " + server.Phone, account.PhoneDisplay);
        await app.LogOutAsync();
    }

    /// <summary>The account page, loaded.</summary>
    static Task<AccountViewModel> AccountAsync() => OpenAsync<AccountViewModel>("//Profile/Account", a => a.IsDataLoaded);

    /// <summary>
    /// Call this only after a step that makes the server text a code. It waits for the OTP page,
    /// then types LastCode, the newest Store message that carries a code.
    /// </summary>
    async Task ValidateCodeAsync()
    {
        await Shows<OtpValidationView>();
        await app.EnterCodeAsync();
    }

    [Fact]
    public async Task ChangePassword_CodeThenLogInWithTheNewOne()
    {
        var (user, password, _) = await SignedInAsync();
        await (await AccountAsync()).EditPasswordCommand.ExecuteAsync(null);
        await Shows<ChangePasswordView>();
        var change = Vm<ChangePasswordViewModel>();
        (change.CurrentPassword, change.Password, change.ConfirmationPassword) = (password, "Newpass22", "Newpass22");
        await change.PrimaryActionCommand.ExecuteAsync(null);
        await ValidateCodeAsync();

        // After validation the app returns to Login, not Home. SignInAsync then waits for Home, so
        // a refused new password fails its Until after 20 s.
        await Shows<LoginView>();
        await app.SignInAsync(user, "Newpass22");
        await app.LogOutAsync();
    }

    [Fact]
    public async Task ChangeMobileNumber_CodeToTheNewNumber()
    {
        var (_, password, server) = await SignedInAsync();
        await (await AccountAsync()).EditPhoneCommand.ExecuteAsync(null);
        await Shows<ChangeMobileNumberView>();
        var change = Vm<ChangeMobileNumberViewModel>();
        var phone = NewPhone();
        // The country is chosen by sending the picker's message rather than by setting
        // SelectedCountryCode, which AccountErrors does instead. Id 1 gives the "+39" prefix
        // checked below.
        WeakReferenceMessenger.Default.Send(new CountrySelectedMessage(change.CountryCodes.Single(c => c.Id == 1))); // the country picker's answer
        (change.Mobile, change.CurrentPassword) = (phone, password);
        await change.CheckMobileNumberWhileFocusedCommand.ExecuteAsync(null);
        await change.PrimaryActionCommand.ExecuteAsync(null);
        await ValidateCodeAsync();

        await Shows<ProfileView>();
        // The code is sent to the new number written as "+39" with no space, e.g. "+393123456789",
        // while the server stores the bare number.
        Assert.Equal("+39" + phone, app.Store.SentMessages.Last(m => m.Code != null).To);
        Assert.Equal(phone, server.Phone);
        await app.LogOutAsync();
    }

    [Fact]
    public async Task RequestPuk_FromTheAccountPage_SendsANewPuk()
    {
        var (_, password, server) = await SignedInAsync();
        await AccountAsync();
        Tap(Field<Grid>(Current, "RequestPukTapArea"));
        await Shows<RequestPukView>();
        var request = Vm<RequestPukViewModel>();
        request.CurrentPassword = password;
        await request.PrimaryActionCommand.ExecuteAsync(null);
        await ValidateCodeAsync();

        await Shows<ProfileView>();
        // The test expects the newest coded message after validation to be the new PUK, so
        // LastCode now holds it instead of the one-time code and must verify against the stored
        // hash.
        Assert.True(ObleVexServer.Store.Verify(app.LastCode, server.PukHash));
        await app.LogOutAsync();
    }

    /// <summary>
    /// Raises the element's single TapGestureRecognizer as a user tap would. Single throws if the
    /// element has none or several.
    /// </summary>
    static void Tap(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(view);

    [Fact]
    public async Task DeleteAccount_AfterConfirmation_LogsOut()
    {
        var (user, _, _) = await SignedInAsync();
        await AccountAsync();
        // Page.ConfirmAnswer is left null here, so the test relies on the confirmation going
        // ahead. The app itself returns to Login, so no LogOutAsync follows.
        Tap(Field<Grid>(Current, "DeleteAccountTapArea"));
        await Shows<LoginView>();
        Assert.Null(app.Store.UserByName(user));
    }

    [Fact]
    public async Task Coupon_ShowsAndSharesMyCode()
    {
        var (_, _, server) = await SignedInAsync();
        await Shell.Current.GoToAsync("//Profile");
        await Vm<ProfileViewModel>().NavigateToCouponCommand.ExecuteAsync(null);
        await Shows<CouponView>();
        var coupon = Vm<CouponViewModel>();
        Assert.Equal(server.Coupon, coupon.CouponCode);

        // Console output is captured until the end of the using scope, where Console.Out is
        // restored. The share must appear as one line holding both "[Share]" and the code, within
        // 20 s.
        using var console = new ConsoleCapture();
        await coupon.ShareCouponCommand.ExecuteAsync(null);
        await console.Said("[Share]", server.Coupon);
        await app.LogOutAsync();
    }

    [Fact]
    public async Task Level_ComesFromTheServer()
    {
        var (_, _, server) = await SignedInAsync();
        // The level is raised on the server before the level page opens, so IsAdvancedCurrent and
        // Session.Level can only reflect 2 through the app reading it from the server.
        server.Level = 2;
        await Shell.Current.GoToAsync("//Profile");
        await Vm<ProfileViewModel>().NavigateToAccountLevelCommand.ExecuteAsync(null);
        await Shows<LevelInfoView>();
        var level = Vm<LevelInfoViewModel>();
        await AppFixture.Until(() => level.IsAdvancedCurrent);
        Assert.Equal(2, app.Session.Level);
        await app.LogOutAsync();
    }

    [Fact]
    public async Task Settings_StoredAndApplied()
    {
        await SignedInAsync();
        await Shell.Current.GoToAsync("//Settings");
        var settings = Vm<SettingsViewModel>();
        settings.SetThemeCommand.Execute("Dark");
        settings.IdleTimeoutMinutes = 5;
        settings.SetDominantHandCommand.Execute("Left");
        settings.IsSimultaneousFilesTransferEnabled = true;
        settings.SelectedLanguageOption = settings.LanguageOptions.Single(o => o.Culture?.Name == "en");
        try
        {
            // The bar items come from the items source of its private ItemsHost layout. For the
            // left hand the bar is mirrored and starts with Search, and the idle timeout of 5
            // minutes is reported as 5 × 60 = 300 seconds.
            var bar = (List<BottomTabItem>)BindableLayout.GetItemsSource(Field<Layout>(Chrome.Children.OfType<BottomTabBarView>().Single(), "ItemsHost"));
            Assert.Equal((AppTheme.Dark, 300, true, "Search"), (Application.Current!.RequestedTheme, app.Get<IIdleService>().GetTimeoutSeconds(),
                app.Get<UploadSettings>().SimultaneousFilesTransfer, bar[0].RouteKey)); // the bar mirrored for the left hand
            Assert.Equal(("en", "Settings"), (LocalizationResourceManager.Instance.CurrentCulture.Name, LocalizationResourceManager.Instance["UI_SettingsText"]));

            var stored = app.Get<SettingsViewModel>(); // reads what was stored
            // The stored timeout stays in minutes (5), and "Left" is stored as
            // IsMirroredForLeftHand true.
            Assert.Equal((AppTheme.Dark, 5, true, true), (stored.SelectedTheme, stored.IdleTimeoutMinutes, stored.IsMirroredForLeftHand, stored.IsSimultaneousFilesTransferEnabled));
        }
        finally
        {
            // Restores the defaults even when an assertion fails, because later tests share the
            // app: system theme, 10 minutes, right hand, no simultaneous transfer and the first
            // language option.
            settings.SetThemeCommand.Execute("Unspecified");
            settings.IdleTimeoutMinutes = 10;
            settings.SetDominantHandCommand.Execute("Right");
            settings.IsSimultaneousFilesTransferEnabled = false;
            settings.SelectedLanguageOption = settings.LanguageOptions[0];
        }
        await app.LogOutAsync();
    }

    [Fact]
    public async Task AccountErrors_AnswerAsMeant()
    {
        // A second account is registered only so that its number is already taken. The signed-in
        // user's hash is kept to show that a wrong password changes nothing.
        var other = (await app.RegisterAsync()).Phone;
        var (user, password, server) = await SignedInAsync();
        var hash = server.PasswordHash;

        // A wrong current password: the form stays, emptied, and nothing changes on the server.
        await (await AccountAsync()).EditPasswordCommand.ExecuteAsync(null);
        await Shows<ChangePasswordView>();
        var change = Vm<ChangePasswordViewModel>();
        (change.CurrentPassword, change.Password, change.ConfirmationPassword) = ("Wrong1234", "Newpass22", "Newpass22");
        await change.PrimaryActionCommand.ExecuteAsync(null);
        Assert.IsType<ChangePasswordView>(Current);
        Assert.Equal("", change.CurrentPassword);
        Assert.Equal(hash, server.PasswordHash);

        // A number another account has: refused before anything is sent.
        await (await AccountAsync()).EditPhoneCommand.ExecuteAsync(null);
        await Shows<ChangeMobileNumberView>();
        var mobile = Vm<ChangeMobileNumberViewModel>();
        (mobile.SelectedCountryCode, mobile.Mobile, mobile.CurrentPassword) = (mobile.CountryCodes.Single(c => c.Id == 1), other, password);
        await mobile.CheckMobileNumberWhileFocusedCommand.ExecuteAsync(null);
        Assert.False(mobile.PrimaryActionCommand.CanExecute(null));

        // A cancelled confirmation: the account stays.
        await AccountAsync();
        // Answers no to the delete confirmation. It is reset to null in finally, so later
        // deletions in the shared app go ahead again.
        Page.ConfirmAnswer = false;
        try { Tap(Field<Grid>(Current, "DeleteAccountTapArea")); }
        finally { Page.ConfirmAnswer = null; }
        Assert.IsType<AccountView>(Current);
        Assert.NotNull(app.Store.UserByName(user));
        await app.LogOutAsync();
    }
}

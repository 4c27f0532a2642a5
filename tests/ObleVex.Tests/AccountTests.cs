using System.Reflection;
using CommunityToolkit.Mvvm.Messaging;
using LannoTro.Controls;
using LannoTro.Core.Messages;
using LannoTro.Services;
using LannoTro.ViewModels;
using LannoTro.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using ObleVex.Core.Models;
using ObleVex.Core.Services;
using Xunit;

namespace ObleVex.Tests;

/// <summary>The account jobs (issue 11), each from sign-in against the server replacement.</summary>
[Collection("app")]
public class AccountTests(AppFixture app)
{
    static Page Current => Shell.Current.CurrentPage;

    static T Vm<T>() => (T)Current.BindingContext;

    /// <summary>A named element of a page (the x:Name fields the XAML step or the page's own code makes).</summary>
    static T Named<T>(object page, string name) =>
        (T)page.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(page)!;

    /// <summary>What AppContentPage puts around each page: top bar, bottom bar, kebab menu, overlays.</summary>
    static Grid Chrome => (Grid)((ContentPage)Current).Content;

    static List<TopBarMenuItem> Kebab => (List<TopBarMenuItem>)BindableLayout.GetItemsSource((Layout)Chrome.Children.OfType<Border>().First().Content);

    async Task<(string User, string Password, ObleVexServer.User Server)> SignedInAsync()
    {
        var (user, password, _) = await app.RegisterAsync();
        await app.SignInAsync(user, password);
        return (user, password, app.Store.UserByName(user)!);
    }

    static Task At<TPage>() => AppFixture.Until(() => Current is TPage);

    async Task LogoutAsync()
    {
        await app.Get<IAuthSessionService>().LogoutAsync();
        await At<LoginView>();
    }

    [Fact]
    public async Task Home_ChromeReachesEverySection()
    {
        await SignedInAsync();
        Assert.IsType<HomeView>(Current);
        Assert.Equal(FlyoutBehavior.Flyout, Shell.Current.FlyoutBehavior); // desktop: the flyout, not the bottom bar

        foreach (var route in new[] { "Statistics", "Consumption", "Alerts", "Upload", "Search" })
        {
            var item = Chrome.Children.OfType<BottomTabBarView>().Single().Items!.Single(i => i.RouteKey == route);
            item.Command!.Execute(null);
            await AppFixture.Until(() => Shell.Current.CurrentState.Location.OriginalString == "//" + route);
        }

        Chrome.Children.OfType<TopBarView>().Single().AvatarTappedCommand.Execute(null);
        await At<ProfileView>();

        Kebab[0].Command.Execute(null);
        await At<SettingsView>();

        Kebab[^1].Command.Execute(null); // About
        var about = Chrome.Children.OfType<AboutOverlay>().Single();
        Assert.True(about.IsVisible);
        var given = app.Services.GetServices<IAboutInfoProvider>().SelectMany(p => p.GetItems()).Select(i => i.Value);
        Assert.Equal(given, Named<VerticalStackLayout>(about, "ItemsLayout").Children.Cast<VerticalStackLayout>().Select(s => ((Label)s.Children[1]).Text));
        Assert.Contains(DeviceInfo.Current.Platform.ToString(), given.ElementAt(3));

        await LogoutAsync();
        Assert.Equal(FlyoutBehavior.Disabled, Shell.Current.FlyoutBehavior);
    }

    [Fact]
    public async Task Profile_OpensAccountInformation()
    {
        var (user, _, server) = await SignedInAsync();
        await Shell.Current.GoToAsync("//Profile");
        await Vm<ProfileViewModel>().NavigateToAccountInfoCommand.ExecuteAsync(null);
        await At<AccountView>();

        var account = Vm<AccountViewModel>();
        await AppFixture.Until(() => account.IsDataLoaded);
        Assert.Equal(user, account.Username);
        Assert.Equal("+39 " + server.Phone, account.PhoneDisplay);
        await LogoutAsync();
    }

    /// <summary>The account page, loaded.</summary>
    static async Task<AccountViewModel> AccountAsync()
    {
        await Shell.Current.GoToAsync("//Profile/Account");
        var account = Vm<AccountViewModel>();
        await AppFixture.Until(() => account.IsDataLoaded);
        return account;
    }

    async Task ValidateCodeAsync()
    {
        await At<OtpValidationView>();
        var otp = Vm<OtpValidationViewModel>();
        otp.Otp = app.LastCode;
        await otp.VerificationCommand.ExecuteAsync(null);
    }

    [Fact]
    public async Task ChangePassword_CodeThenLogInWithTheNewOne()
    {
        var (user, password, _) = await SignedInAsync();
        await (await AccountAsync()).EditPasswordCommand.ExecuteAsync(null);
        await At<ChangePasswordView>();
        var change = Vm<ChangePasswordViewModel>();
        (change.CurrentPassword, change.Password, change.ConfirmationPassword) = (password, "Newpass22", "Newpass22");
        await change.PrimaryActionCommand.ExecuteAsync(null);
        await ValidateCodeAsync();

        await At<LoginView>();
        await app.SignInAsync(user, "Newpass22");
        await LogoutAsync();
    }

    [Fact]
    public async Task ChangeMobileNumber_CodeToTheNewNumber()
    {
        var (_, password, server) = await SignedInAsync();
        await (await AccountAsync()).EditPhoneCommand.ExecuteAsync(null);
        await At<ChangeMobileNumberView>();
        var change = Vm<ChangeMobileNumberViewModel>();
        var phone = $"3{Random.Shared.NextInt64(100000000, 999999999)}";
        WeakReferenceMessenger.Default.Send(new CountrySelectedMessage(change.CountryCodes.Single(c => c.Id == 1))); // the country picker's answer
        (change.Mobile, change.CurrentPassword) = (phone, password);
        await change.CheckMobileNumberWhileFocusedCommand.ExecuteAsync(null);
        await change.PrimaryActionCommand.ExecuteAsync(null);
        await ValidateCodeAsync();

        await At<ProfileView>();
        Assert.Equal("+39" + phone, app.Store.SentMessages.Last(m => m.Code != null).To);
        Assert.Equal(phone, server.Phone);
        await LogoutAsync();
    }

    [Fact]
    public async Task RequestPuk_FromTheAccountPage_SendsANewPuk()
    {
        var (_, password, server) = await SignedInAsync();
        await AccountAsync();
        Tap(Named<Grid>(Current, "RequestPukTapArea"));
        await At<RequestPukView>();
        var request = Vm<RequestPukViewModel>();
        request.CurrentPassword = password;
        await request.PrimaryActionCommand.ExecuteAsync(null);
        await ValidateCodeAsync();

        await At<ProfileView>();
        Assert.True(ObleVexServer.Store.Verify(app.LastCode, server.PukHash));
        await LogoutAsync();
    }

    static void Tap(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(view);

    [Fact]
    public async Task DeleteAccount_AfterConfirmation_LogsOut()
    {
        var (user, _, _) = await SignedInAsync();
        await AccountAsync();
        Tap(Named<Grid>(Current, "DeleteAccountTapArea"));
        await At<LoginView>();
        Assert.Null(app.Store.UserByName(user));
    }

    sealed class SharedText : IShare
    {
        public ShareTextRequest? Request;
        public Task RequestAsync(ShareTextRequest request) => Task.FromResult(Request = request);
    }

    [Fact]
    public async Task Coupon_ShowsAndSharesMyCode()
    {
        var (_, _, server) = await SignedInAsync();
        await Shell.Current.GoToAsync("//Profile");
        await Vm<ProfileViewModel>().NavigateToCouponCommand.ExecuteAsync(null);
        await At<CouponView>();
        var coupon = Vm<CouponViewModel>();
        Assert.Equal(server.Coupon, coupon.CouponCode);

        var (shared, standIn) = (new SharedText(), Share.Default);
        Share.Default = shared;
        try { await coupon.ShareCouponCommand.ExecuteAsync(null); }
        finally { Share.Default = standIn; }
        Assert.Contains(server.Coupon, shared.Request!.Text);
        await LogoutAsync();
    }

    [Fact]
    public async Task Level_ComesFromTheServer()
    {
        var (_, _, server) = await SignedInAsync();
        server.Level = 2;
        await Shell.Current.GoToAsync("//Profile");
        await Vm<ProfileViewModel>().NavigateToAccountLevelCommand.ExecuteAsync(null);
        await At<LevelInfoView>();
        var level = Vm<LevelInfoViewModel>();
        await AppFixture.Until(() => level.IsAdvancedCurrent);
        Assert.Equal(2, app.Session.Level);
        await LogoutAsync();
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
            var bar = (List<BottomTabItem>)BindableLayout.GetItemsSource(Named<Layout>(Chrome.Children.OfType<BottomTabBarView>().Single(), "ItemsHost"));
            Assert.Equal((AppTheme.Dark, 300, true, "Search"), (Application.Current!.RequestedTheme, app.Get<IIdleService>().GetTimeoutSeconds(),
                app.Get<UploadSettings>().SimultaneousFilesTransfer, bar[0].RouteKey)); // the bar mirrored for the left hand
            Assert.Equal(("en", "Settings"), (LocalizationResourceManager.Instance.CurrentCulture.Name, LocalizationResourceManager.Instance["UI_SettingsText"]));

            var stored = app.Get<SettingsViewModel>(); // reads what was stored
            Assert.Equal((AppTheme.Dark, 5, true, true), (stored.SelectedTheme, stored.IdleTimeoutMinutes, stored.IsMirroredForLeftHand, stored.IsSimultaneousFilesTransferEnabled));
        }
        finally
        {
            settings.SetThemeCommand.Execute("Unspecified");
            settings.IdleTimeoutMinutes = 10;
            settings.SetDominantHandCommand.Execute("Right");
            settings.IsSimultaneousFilesTransferEnabled = false;
            settings.SelectedLanguageOption = settings.LanguageOptions[0];
        }
        await LogoutAsync();
    }

    [Fact]
    public async Task AccountErrors_AnswerAsMeant()
    {
        var other = (await app.RegisterAsync()).Phone;
        var (user, password, server) = await SignedInAsync();
        var hash = server.PasswordHash;

        // A wrong current password: the form stays, emptied, and nothing changes on the server.
        await (await AccountAsync()).EditPasswordCommand.ExecuteAsync(null);
        await At<ChangePasswordView>();
        var change = Vm<ChangePasswordViewModel>();
        (change.CurrentPassword, change.Password, change.ConfirmationPassword) = ("Wrong1234", "Newpass22", "Newpass22");
        await change.PrimaryActionCommand.ExecuteAsync(null);
        Assert.IsType<ChangePasswordView>(Current);
        Assert.Equal("", change.CurrentPassword);
        Assert.Equal(hash, server.PasswordHash);

        // A number another account has: refused before anything is sent.
        await (await AccountAsync()).EditPhoneCommand.ExecuteAsync(null);
        await At<ChangeMobileNumberView>();
        var mobile = Vm<ChangeMobileNumberViewModel>();
        (mobile.SelectedCountryCode, mobile.Mobile, mobile.CurrentPassword) = (mobile.CountryCodes.Single(c => c.Id == 1), other, password);
        await mobile.CheckMobileNumberWhileFocusedCommand.ExecuteAsync(null);
        Assert.False(mobile.PrimaryActionCommand.CanExecute(null));

        // A cancelled confirmation: the account stays.
        await AccountAsync();
        Page.ConfirmAnswer = false;
        try { Tap(Named<Grid>(Current, "DeleteAccountTapArea")); }
        finally { Page.ConfirmAnswer = null; }
        Assert.IsType<AccountView>(Current);
        Assert.NotNull(app.Store.UserByName(user));
        await LogoutAsync();
    }
}

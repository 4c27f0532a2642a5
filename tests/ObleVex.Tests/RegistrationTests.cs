using System.Reflection;
using LannoTro.Services;
using LannoTro.ViewModels;
using LannoTro.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Media;
using ObleVex.Core.Models;
using Xunit;
using static ObleVex.Tests.AppFixture;

namespace ObleVex.Tests;

/// <summary>
/// The registration jobs (issue 7): a new account from the registration page through terms, privacy
/// policy, one-time code and recovery code, then its login; the country picker; the referral coupon.
/// </summary>
[Collection("app")]
public class RegistrationTests(AppFixture app)
{
    static Page Current => Shell.Current.CurrentPage;

    /// <summary>
    /// The cast holds only because Shows&lt;T&gt; has waited for a page of type T to be current.
    /// </summary>
    static async Task<T> GoAsync<T>(Func<Task> action) where T : Page
    {
        await action();
        await Shows<T>();
        return (T)Current;
    }

    /// <summary>The registration page, its form filled as a user would (the debounced availability checks follow).</summary>
    async Task<RegistrationViewModel> FillRegistrationAsync(string username, string phone, int country = 1)
    {
        var vm = (await GoAsync<RegistrationView>(() => Shell.Current.GoToAsync("//Registration"))).BindingContext as RegistrationViewModel;
        // Single throws unless exactly one country has this id.
        vm.SelectedCountryCode = vm.CountryCodes.Single(c => c.Id == country);
        (vm.Username, vm.Password, vm.ConfirmationPassword, vm.Mobile) = (username, "Secret99", "Secret99", phone);
        return vm;
    }

    /// <summary>Terms, then privacy policy: accepted and continued; the account waits for its code.</summary>
    static async Task AcceptTermsAndPrivacyAsync()
    {
        await Shows<EndUserInformationsView>();
        Vm<EndUserInformationsViewModel>().TermsAccepted = true;
        await GoAsync<PrivacyPolicyView>(() => Vm<EndUserInformationsViewModel>().ContinueCommand.ExecuteAsync(null));
        Vm<PrivacyPolicyViewModel>().PrivacyAccepted = true;
        await GoAsync<OtpValidationView>(() => Vm<PrivacyPolicyViewModel>().ContinueCommand.ExecuteAsync(null));
    }

    [Fact]
    public async Task Register_FromTheForm_ThroughTermsPrivacyCodeAndRecoveryCode_ThenLogsIn()
    {
        // The random 8-hex-character suffix keeps repeated runs from hitting a name the store
        // already holds.
        var username = "new" + Guid.NewGuid().ToString("N")[..8];
        var vm = await FillRegistrationAsync(username, NewPhone());
        Assert.True(vm.IsFormValid);

        // This answers the coupon question with no. It is reset in finally so no later dialog gets
        // a canned answer.
        Page.ConfirmAnswer = false; // "do you have a coupon?" no
        try { await vm.RegistrationCommand.ExecuteAsync(null); }
        finally { Page.ConfirmAnswer = null; }
        await AcceptTermsAndPrivacyAsync();

        // The caller must be "RP" here, because the code step that follows leads to the recovery
        // code page.
        Assert.Equal("RP", app.Session.NavigationCaller);
        await GoAsync<RecoveryCodeView>(() => app.EnterCodeAsync());

        var recovery = Vm<RecoveryCodeViewModel>();
        var user = app.Store.UserByName(username);
        // The shown code goes through CleanKey before it is checked against the stored hash.
        Assert.True(ObleVexServer.Store.Verify(ObleVexServer.Store.CleanKey(recovery.Code), user.RecoveryHash));
        Assert.False(recovery.ContinueCommand.CanExecute(null)); // only once the user says it is saved
        recovery.ToggleSavedCommand.Execute(null);
        await GoAsync<LoginView>(() => recovery.ContinueCommand.ExecuteAsync(null));

        await app.SignInAsync(username, "Secret99");
        Assert.Contains(app.Session.UniqueId, app.Store.Sessions.Keys);
        await app.LogOutAsync();
    }

    [Fact]
    public async Task CountryPicker_CountryThenLanguage_ReachesTheRegistrationForm()
    {
        var vm = await FillRegistrationAsync("pick" + Guid.NewGuid().ToString("N")[..8], "");
        var picker = (await GoAsync<CountryPickerView>(() => vm.OpenCountryPickerCommand.ExecuteAsync(null))).BindingContext as CountryPickerViewModel;

        await picker.SelectCountryCommand.ExecuteAsync(picker.Countries.Single(c => c.Id == 8));
        Assert.True(picker.IsShowingLanguages); // Country/GetCountryLanguages: three languages
        await GoAsync<RegistrationView>(() => picker.SelectLanguageCommand.ExecuteAsync(picker.Languages.Single(l => l.CultureCode == "fr-CH")));

        // The picker must hand back the same view model instance, not a new one, or the values
        // already typed would be lost.
        Assert.Same(vm, Current.BindingContext);
        Assert.Equal((8, "fr-CH"), (vm.SelectedCountryCode.Id, vm.SelectedCountryCode.CultureCode));
        Assert.StartsWith("pick", vm.Username); // the form kept what was typed
    }

    [Fact]
    public async Task Coupon_ScannedByTheCamera_GoesWithSetUser()
    {
        var (referrer, _, _) = await app.RegisterAsync();
        var coupon = app.Store.UserByName(referrer).Coupon;
        var username = "cpn" + Guid.NewGuid().ToString("N")[..8];
        var vm = await FillRegistrationAsync(username, NewPhone());
        // DeviceInfo.Current and the media picker are static and shared by every test in the
        // collection, so both are restored in finally.
        var device = DeviceInfo.Current;
        try
        {
            // The camera exists on phones: play one, whose camera sees the coupon's QR code.
            DeviceInfo.Current = new DeviceInfoImplementation { Platform = DevicePlatform.Android, Idiom = DeviceIdiom.Phone };
            ((MediaPickerImplementation)MediaPicker.Default).IsCaptureSupported = true;
            // The scanned text is made different from the stored coupon: the first four characters
            // are lowercased and a hyphen is added, so "ABCD1234" becomes "abcd-1234". The check
            // that follows shows it is normalised back to the stored coupon. The slices need a
            // coupon of at least four characters.
            Environment.SetEnvironmentVariable("OBLEVEX_BARCODE_TEXT", coupon[..4].ToLowerInvariant() + "-" + coupon[4..]);
            await GoAsync<CouponEntryView>(() => vm.RegistrationCommand.ExecuteAsync(null)); // "do you have a coupon?" yes
            await GoAsync<EndUserInformationsView>(() => Vm<CouponEntryViewModel>().ToggleScanCommand.ExecuteAsync(null));
        }
        finally
        {
            DeviceInfo.Current = device;
            ((MediaPickerImplementation)MediaPicker.Default).IsCaptureSupported = false;
            Environment.SetEnvironmentVariable("OBLEVEX_BARCODE_TEXT", null);
        }
        Assert.Equal(coupon, Vm<EndUserInformationsViewModel>().Coupon);
        await AcceptTermsAndPrivacyAsync();

        // Before the code is entered, the pending operation already carries the coupon.
        Assert.Equal(coupon, app.Store.Ops.Values.Single(o => o.Username == username).Coupon);
        await GoAsync<LoginView>(() => Vm<OtpValidationViewModel>().AbandonCommand.ExecuteAsync(null));
        Assert.DoesNotContain(app.Store.Ops.Values, o => o.Username == username); // abandoned: rolled back
    }

    [Fact]
    public async Task ErrorPaths_InvalidFields_TakenNameOrNumber_UnknownCoupon()
    {
        var (taken, _, takenPhone) = await app.RegisterAsync();
        var vm = await FillRegistrationAsync("ok" + Guid.NewGuid().ToString("N")[..8], NewPhone());
        Assert.True(vm.IsFormValid);

        // A matching confirmation typed, then the password edited: the confirmation field shows the mismatch.
        var page = (RegistrationView)Current;
        // This sets the entry's text and then calls the page's private handler by reflection, as
        // the TextChanged event would. If the handler is renamed, the null-forgiving lookup
        // throws.
        void Typed(string entry, string text)
        {
            Field<Entry>(page, entry + "Entry").Text = text;
            typeof(RegistrationView).GetMethod($"On{entry}TextChanged", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(page, [null, new TextChangedEventArgs(null, text)]);
        }
        Typed("ConfirmationPassword", "Secret99");
        vm.Password = "Secret98";
        Typed("Password", "Secret98");
        Assert.False(Field<bool>(page, "_isConfirmationValid"));
        Assert.Equal(Application.Current.Resources["WarningLight"], Field<Label>(page, "ConfirmationToggleIcon").TextColor);
        // The password is put back so the checks below start from a valid form.
        vm.Password = "Secret99";

        // Empty or invalid fields: the form is not valid and the command does not run.
        foreach (var (field, value) in new[] { ("Username", ""), ("Username", "ab"), ("Username", "bad name"), ("Password", "pa$$word"),
                                               ("ConfirmationPassword", "Other99"), ("Mobile", "12345"), ("Mobile", "212345678") })
        {
            // Only one field is made invalid at a time and then restored, so each failure points
            // to that field and value.
            var before = typeof(RegistrationViewModel).GetProperty(field).GetValue(vm);
            typeof(RegistrationViewModel).GetProperty(field).SetValue(vm, value);
            Assert.False(vm.RegistrationCommand.CanExecute(null), $"{field}={value}");
            typeof(RegistrationViewModel).GetProperty(field).SetValue(vm, before);
        }
        vm.SelectedCountryCode = vm.CountryCodes[0]; // no country picked
        Assert.False(vm.IsFormValid);

        // A taken username or number: the server says so, the form stays invalid.
        vm = await FillRegistrationAsync(taken.ToUpperInvariant(), takenPhone);
        // The availability checks are debounced and asynchronous, so the test waits for both to
        // report.
        await AppFixture.Until(() => !vm.IsUsernameValidInDb && !vm.IsMobileNumberValidInDb);
        Assert.False(vm.RegistrationCommand.CanExecute(null));

        // An unknown coupon, typed: refused, the page stays; a malformed one can't be sent.
        vm = await FillRegistrationAsync("cp" + Guid.NewGuid().ToString("N")[..8], NewPhone());
        var coupon = (await GoAsync<CouponEntryView>(() => vm.RegistrationCommand.ExecuteAsync(null))).BindingContext as CouponEntryViewModel;
        // This code is well formed, so the command runs and the server refuses it.
        coupon.CouponText = "ZZZZ9999";
        await coupon.ConfirmCommand.ExecuteAsync(null);
        Assert.IsType<CouponEntryView>(Current);
        coupon.CouponText = "bad code!";
        Assert.False(coupon.ConfirmCommand.CanExecute(null));
        // Back and then abandon, so the next test in the collection starts on the login page.
        await GoAsync<RegistrationView>(() => coupon.BackCommand.ExecuteAsync(null));
        await GoAsync<LoginView>(() => vm.AbandonCommand.ExecuteAsync(null));
    }
}

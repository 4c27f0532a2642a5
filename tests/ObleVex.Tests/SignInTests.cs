/*
 * Drives the sign-in flows through the pages' view models against the fixture's server
 * replacement, whose Store exposes users, sessions, pending operations and sent texts. Each test
 * starts by waiting for the login page and, because the shell and fixture are shared across the
 * "app" collection, leaves the app on the login page or signed out. The helpers submit the login
 * form, sign in fully, and replace a lost phone number. Flows covered are password plus code, code
 * resend and abandon, PUK mode with a forced new password, phone replacement with a PUK or a
 * recovery code, three kinds of logout, and the error messages.
 */
using System.Reflection;
using LannoTro;
using LannoTro.Services;
using LannoTro.ViewModels;
using LannoTro.Views;
using Microsoft.Maui.Controls;
using ObleVex.Core.Languages;
using ObleVex.Core.Services;
using Xunit;
using static ObleVex.Tests.AppFixture;

namespace ObleVex.Tests;

/// <summary>
/// The sign-in jobs (issue 6): the pages' view models driven as the pages drive them, against the server replacement.
/// </summary>
[Collection("app")]
public sealed class SignInTests(AppFixture app)
{
    /// <summary>
    /// Passed as the session argument on direct core calls and expected as the session's UniqueId
    /// once an operation is abandoned or the user logs out.
    /// </summary>
    private const string Zero = "00000000-0000-0000-0000-000000000000";

    /// <summary>The login page's button, with the password (or the PUK in PUK mode).</summary>
    private static async Task SubmitLoginAsync(string username, string password, string puk = null)
    {
        var login = Vm<LoginViewModel>();
        login.Username = username;
        if (puk is null) login.Password = password; else login.Puk = puk;
        // IsFormValid is set from the local checks, as the page would set it, because
        // LoginCommand's CanExecute follows it. Password mode checks the password; PUK mode checks
        // the PUK.
        login.IsFormValid = login.IsUsernameLocalValid && (puk is null ? login.IsPasswordLocalValid : login.IsPukLocalValid);
        await login.LoginCommand.ExecuteAsync(null);
    }

    private async Task<string> LogInAsync(string username, string password)
    {
        await app.SignInAsync(username, password);
        // The returned UniqueId is the key of the new session in Store.Sessions.
        return app.Session.UniqueId;
    }

    [Fact]
    public async Task Password_then_code_opens_Home_with_the_session()
    {
        await Shows<LoginView>();
        var (user, password, _) = await app.RegisterAsync();

        var token = await LogInAsync(user, password);

        // A null Ended means the server still counts the session as live.
        Assert.Null(app.Store.Sessions[token].Ended);
        Assert.Equal(user, app.Store.UserById(app.Store.Sessions[token].UserId).Username);
        Assert.Equal(app.Store.UserByName(user).Coupon, app.Session.CouponCode);
        Assert.True(app.Get<INavigationChromeService>().IsPostLoginPhase);
        await app.LogOutAsync();
    }

    [Fact]
    public async Task Code_resent_then_operation_abandoned()
    {
        await Shows<LoginView>();
        var (user, password, _) = await app.RegisterAsync();
        await SubmitLoginAsync(user, password);
        await Shows<OtpValidationView>();
        // The operation id and first code are captured before the resend so they can be compared
        // afterwards.
        var (otp, operation, first) = (Vm<OtpValidationViewModel>(), app.Session.UniqueId, app.LastCode);

        await otp.SMSRequestCommand.ExecuteAsync(null);
        // Two requests: the text sent at login plus the resend.
        Assert.Equal(2, otp.RequestCount);
        Assert.NotEqual(first, app.LastCode);
        // The server's stored code for the operation is the newest one, so the first code no
        // longer matches.
        Assert.Equal(app.LastCode, app.Store.Ops[operation].Otp);

        await otp.AbandonCommand.ExecuteAsync(null);
        await Shows<LoginView>();
        // Abandoning deletes the pending operation on the server and resets the session id on the
        // client.
        Assert.False(app.Store.Ops.ContainsKey(operation));
        Assert.Equal(Zero, app.Session.UniqueId);
    }

    [Fact]
    public async Task Puk_then_code_then_forced_new_password()
    {
        await Shows<LoginView>();
        var (user, password, _) = await app.RegisterAsync();
        var puk = app.LastCode; // texted at registration
        // RequiresPuk makes the next password login switch the page into PUK mode.
        app.Store.UserByName(user).RequiresPuk = true;

        await SubmitLoginAsync(user, password);
        // The first submit only flips the mode; the second sends the PUK.
        Assert.True(Vm<LoginViewModel>().IsPukMode);
        await SubmitLoginAsync(user, null, puk);
        await Shows<OtpValidationView>();
        await app.EnterCodeAsync();
        await Shows<ForcedResetPasswordView>();
        var reset = Vm<ForcedResetPasswordViewModel>();
        reset.Password = reset.ConfirmationPassword = "NewPassw0rd";
        await reset.ResetPasswordCommand.ExecuteAsync(null);
        await Shows<LoginView>();

        // After the forced reset, the newest outgoing text is a PUK message, and signing in with
        // the new password proves the change.
        Assert.StartsWith("Your ObleVex PUK", app.Store.SentMessages.Last().Text);
        await LogInAsync(user, "NewPassw0rd");
        await app.LogOutAsync();
    }

    [Fact]
    public async Task Lost_phone_replaced_with_the_puk_and_with_the_recovery_code()
    {
        await Shows<LoginView>();
        // With the PUK, from the code page after the password.
        var (user, password, _) = await app.RegisterAsync();
        await SubmitLoginAsync(user, password);
        await Shows<OtpValidationView>();
        await Vm<OtpValidationViewModel>().LostPhoneCommand.ExecuteAsync(null);
        // The secret is the code of the last text mentioning the PUK.
        var phone = await ReplacePhoneAsync(app.Store.SentMessages.Last(m => m.Text.Contains("PUK")).Code);
        Assert.Equal(phone, app.Store.UserByName(user).PendingPhone.Phone);

        // With the recovery code, from the code page after the PUK (password forgotten).
        var core = app.Get<ILoginService>();
        var (other, recovery) = ($"lost{Guid.NewGuid().ToString("N")[..8]}", "");
        // A second user is registered directly through the core. SetUser returns the operation id
        // in ReturnedTextValue, and validating it with the texted code returns the recovery code.
        var set = await core.SetUser(Zero, other, "Passw0rd1", 1, "it-IT", NewPhone());
        recovery = (await core.ValOtp(Zero, set.ReturnedTextValue, app.LastCode, "R")).Data.RecoveryCode;
        app.Store.UserByName(other).RequiresPuk = true;
        await SubmitLoginAsync(other, "Passw0rd1");
        // The most recently texted code serves as the PUK for this user.
        await SubmitLoginAsync(other, null, app.LastCode);
        await Shows<OtpValidationView>();
        await Vm<OtpValidationViewModel>().LostPhoneCommand.ExecuteAsync(null);
        // Reached after a PUK, the lost-phone page asks for the recovery code instead.
        Assert.Equal(Language.UI_RecoveryCodeInputLabel, Vm<LostPhoneViewModel>().SecretFieldLabel);
        phone = await ReplacePhoneAsync(recovery);
        Assert.Equal(phone, app.Store.UserByName(other).PendingPhone.Phone);
    }

    /// <summary>The lost-phone page: new number and secret, then the code texted to the new number.</summary>
    private async Task<string> ReplacePhoneAsync(string secret)
    {
        await Shows<LostPhoneView>();
        var (lost, phone) = (Vm<LostPhoneViewModel>(), NewPhone());
        lost.SelectedCountryCode = lost.CountryCodes.First(c => c.Id == 1);
        (lost.Mobile, lost.Puk) = (phone, secret);
        await lost.PrimaryActionCommand.ExecuteAsync(null);
        await Shows<OtpValidationView>();
        // The confirmation code goes to the new number; EndsWith allows for a prefix before the
        // local number.
        Assert.EndsWith(phone, app.Store.SentMessages.Last().To);
        await app.EnterCodeAsync();
        await Shows<LoginView>();
        return phone;
    }

    [Fact]
    public async Task Logout_by_idle_time_by_the_shell_and_by_a_login_elsewhere()
    {
        await Shows<LoginView>();
        var (user, password, _) = await app.RegisterAsync();

        // Idle: the timer runs only once signed in.
        var idle = app.Get<IIdleService>();
        // The configured timeout is saved so it can be restored after the one-second test.
        var (seconds, timeouts) = (idle.GetTimeoutSeconds(), 0);
        Action counted = () => timeouts++;
        idle.IdleTimeoutReached += counted;
        idle.Configure(TimeSpan.FromSeconds(1));
        // 1.5 s of waiting with a 1 s timeout raises nothing while signed out.
        await Task.Delay(1500);
        Assert.Equal(0, timeouts);
        var token = await LogInAsync(user, password);
        // Signed in with a 1 s timeout, the idle logout returns the app to the login page.
        await Shows<LoginView>();
        idle.Configure(TimeSpan.FromSeconds(seconds));
        idle.IdleTimeoutReached -= counted;
        Assert.Equal(1, timeouts);
        // The server marks the ended session SESSION_EXPIRED asynchronously, so the test polls for
        // it.
        await AppFixture.Until(() => app.Store.Sessions[token].Ended == "SESSION_EXPIRED");

        // The shell's Logout (confirmed).
        token = await LogInAsync(user, password);
        // The private footer handler is invoked by reflection with null sender and arguments.
        typeof(AppShell).GetMethod("OnLogoutFooterTapped", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(Shell.Current, [null, null]);
        await Shows<LoginView>();
        Assert.Equal(Zero, app.Session.UniqueId);
        Assert.False(app.Get<INavigationChromeService>().IsPostLoginPhase);
        await AppFixture.Until(() => app.Store.Sessions[token].Ended == "SESSION_EXPIRED");

        // A login elsewhere replaces the session: the next page notices it.
        token = await LogInAsync(user, password);
        var core = app.Get<ILoginService>();
        // A second login plus code validation for the same user creates a new session, which ends
        // the first one as replaced.
        await core.ValOtp(Zero, (await core.Login(Zero, user, password)).ReturnedTextValue, app.LastCode, "L");
        Assert.Equal("SESSION_REPLACED", app.Store.Sessions[token].Ended);
        // Waiting out MinInterval keeps the watcher from skipping the check triggered by the next
        // navigation.
        await Task.Delay(Field<TimeSpan>(typeof(SessionWatcher), "MinInterval")); // the watcher asks at most this often
        using var console = new ConsoleCapture();
        // Navigating to another page prompts the watcher, which finds the replaced session and
        // sends the user back to login.
        await Shell.Current.GoToAsync("//Profile");
        await Shows<LoginView>();
        await console.Said(Language.UI_SessionReplacedText);
        Assert.Equal(Zero, app.Session.UniqueId);
    }

    [Fact]
    public async Task Empty_field_wrong_password_wrong_puk_wrong_or_expired_code()
    {
        await Shows<LoginView>();
        var (user, password, _) = await app.RegisterAsync();
        var puk = app.LastCode;
        using var console = new ConsoleCapture();

        var login = Vm<LoginViewModel>();
        (login.Username, login.Password) = (user, "");
        login.IsFormValid = login.IsUsernameLocalValid && login.IsPasswordLocalValid;
        // With an empty password the form is invalid, so the command cannot run.
        Assert.False(login.LoginCommand.CanExecute(null));

        await SubmitLoginAsync(user, "Wr0ngPassword");
        await console.Said(Language.UI_CredentialsNotValidText);
        Assert.IsType<LoginView>(Shell.Current.CurrentPage);

        app.Store.UserByName(user).RequiresPuk = true;
        await SubmitLoginAsync(user, password);
        await SubmitLoginAsync(user, null, "AAAA-BBBB-CCCC");
        await console.Said(Language.UI_PukNotValidText);
        // A refused PUK clears the PUK field.
        Assert.Equal("", Vm<LoginViewModel>().Puk);

        await SubmitLoginAsync(user, null, puk);
        await Shows<OtpValidationView>();
        var otp = Vm<OtpValidationViewModel>();
        otp.Otp = "";
        Assert.False(otp.IsFormValid);
        await app.EnterCodeAsync("AAAA2222");
        await console.Said(Language.UI_OtpCodeNotValidText);
        // Backdating the expiry by one second turns the correct code into an expired one.
        app.Store.Ops[app.Session.UniqueId].OtpExpires = DateTime.UtcNow.AddSeconds(-1);
        await app.EnterCodeAsync();
        await console.Said(Language.UI_OtpCodeExpiredText);
        Assert.IsType<OtpValidationView>(Shell.Current.CurrentPage);

        // Abandoning leaves the shared shell on the login page for the next test.
        await otp.AbandonCommand.ExecuteAsync(null);
        await Shows<LoginView>();
    }
}

using System.Net;
using System.Net.Sockets;
using System.Reflection;
using LannoTro;
using LannoTro.Services;
using Microsoft.AspNetCore.Builder;
using LannoTro.ViewModels;
using LannoTro.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using ObleVex.Core.Models;
using ObleVex.Core.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObleVex.Tests;

/// <summary>
/// The program as it starts (MauiProgram.CreateMauiApp, then the host's start) against the server
/// replacement started in-process on a free loopback port. Tests drive the view models as the pages would.
/// </summary>
public sealed class AppFixture : IAsyncLifetime
{
    /// <summary>
    /// Shared by every registration in the process; incremented with Interlocked.
    /// </summary>
    private static int _accounts;

    public WebApplication Server { get; private set; }
    public ObleVexServer.Store Store => Server.Services.GetRequiredService<ObleVexServer.Store>();
    public MauiApp App { get; private set; }
    public Window Window { get; private set; }
    public IServiceProvider Services => App.Services;
    public ISessionService Session => Services.GetRequiredService<ISessionService>();

    public async Task InitializeAsync()
    {
        // A new data folder per run, set before the server is built and the app created so both
        // read it.
        Environment.SetEnvironmentVariable("OBLEVEX_DATA_DIR", Path.Combine(Path.GetTempPath(), "oblevex-tests-" + Guid.NewGuid().ToString("N")));
        // Port 0 lets the OS pick a port. Server.Urls holds the real address only after
        // StartAsync.
        Server = ObleVexServer.ServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
        await Server.StartAsync();
        App = MauiProgram.CreateMauiApp();
        // Set before the host starts, with a trailing slash so relative request paths are appended
        // under it.
        Services.GetRequiredService<UploadSettings>().BaseAddress = Server.Urls.First() + "/";
        Window = MauiHost.Program.Start(App);
        // Start-up is done once the Login page shows.
        await Until(() => Shell.Current?.CurrentPage is LoginView);
    }

    public async Task DisposeAsync() => await Server.StopAsync();

    public T Get<T>() => Services.GetRequiredService<T>();

    /// <summary>Waits until the condition holds (pages and view models work asynchronously), at most 20 s.</summary>
    public static async Task Until(Func<bool> condition)
    {
        // Polls every 50 ms. The condition is tested once more after the deadline, so one that
        // turns true at the last moment still passes.
        var deadline = DateTime.UtcNow.AddSeconds(20);
        while (!condition() && DateTime.UtcNow < deadline)
            await Task.Delay(50);
        Assert.True(condition(), "condition not reached in time");
    }

    /// <summary>The last one-time code the server texted.</summary>
    public string LastCode => Store.SentMessages.Last(m => m.Code != null).Code;

    /// <summary>A new account made through the core's own registration calls (SetUser, then the code sent).</summary>
    public async Task<(string Username, string Password, string Phone)> RegisterAsync()
    {
        var n = Interlocked.Increment(ref _accounts);
        // The counter plus six GUID hex digits, e.g. "user3" + "a1b2c3". Passw0rd1 is used for
        // every account.
        var (username, password, phone) = ($"user{n}{Guid.NewGuid().ToString("N")[..6]}", "Passw0rd1", NewPhone());
        var login = Get<ILoginService>();
        var set = await login.SetUser(Guid.Empty.ToString(), username, password, 1, "it-IT", phone);
        // RetCode 1 is the success answer both calls are held to.
        Assert.Equal(1, set.RetCode);
        var done = await login.ValOtp(Guid.Empty.ToString(), set.ReturnedTextValue, LastCode, "R");
        Assert.Equal(1, done.RetCode);
        return (username, password, phone);
    }

    /// <summary>
    /// Uploads files as the Upload page does (the session must be signed in): the files picked in the picker,
    /// the tags typed and sent, the upload started; returns when the upload cycle has ended.
    /// </summary>
    public async Task<UploadViewModel> UploadAsync(string tags, params string[] paths)
    {
        var vm = Get<UploadViewModel>();
        // The picker reads this list, joined with the platform's path separator (';' on Windows,
        // ':' elsewhere).
        Environment.SetEnvironmentVariable("OBLEVEX_PICK_FILES", string.Join(Path.PathSeparator, paths));
        // Read before navigating: the view model keeps its messages between calls. A fresh one
        // waits for the composer; a used one restarts its cycle instead.
        bool fresh = vm.Messages.Count == 0;
        if (Shell.Current.CurrentPage is not UploadView)
            await Shell.Current.GoToAsync("//Upload");
        if (fresh)
            await Until(() => vm.IsComposerEnabled);
        else
            await vm.RestartCycleAsync();
        vm.EntryText = tags;
        await vm.SendMessageCommand.ExecuteAsync(null);
        await vm.StartUploadCommand.ExecuteAsync(null);
        return vm;
    }

    /// <summary>Signs in as a user would: the Login page's fields and command, then the texted code on the OTP page.</summary>
    public async Task SignInAsync(string username, string password)
    {
        await Shell.Current.GoToAsync("//Login");
        var login = Vm<LoginViewModel>();
        (login.Username, login.Password, login.IsFormValid) = (username, password, true);
        await login.LoginCommand.ExecuteAsync(null);
        await Shows<OtpValidationView>();
        await EnterCodeAsync();
        await Shows<HomeView>();
    }

    /// <summary>A new account (RegisterAsync), signed in (SignInAsync): ends on Home.</summary>
    public async Task<(string Username, string Password)> SignInNewAsync()
    {
        var (username, password, _) = await RegisterAsync();
        await SignInAsync(username, password);
        return (username, password);
    }

    /// <summary>The code page: the last texted code (or the one given) typed and sent.</summary>
    public async Task EnterCodeAsync(string code = null)
    {
        var otp = Vm<OtpValidationViewModel>();
        otp.Otp = code ?? LastCode;
        await otp.VerificationCommand.ExecuteAsync(null);
    }

    /// <summary>Logs out as the app does and waits for the Login page.</summary>
    public async Task LogOutAsync()
    {
        await Get<IAuthSessionService>().LogoutAsync();
        await Shows<LoginView>();
    }

    /// <summary>The view model of the page on show.</summary>
    public static T Vm<T>() => (T)Shell.Current.CurrentPage.BindingContext;

    /// <summary>Waits until the shell shows a page of this type.</summary>
    public static Task Shows<TPage>() => Until(() => Shell.Current.CurrentPage is TPage);

    /// <summary>Opens a page by its route and waits until its view model is ready.</summary>
    public static async Task<T> OpenAsync<T>(string route, Func<T, bool> ready)
    {
        await Shell.Current.GoToAsync(route);
        await Until(() => Shell.Current.CurrentPage.BindingContext is T vm && ready(vm));
        return Vm<T>();
    }

    /// <summary>A new Italian mobile number.</summary>
    public static string NewPhone() => $"3{Random.Shared.NextInt64(100000000, 999999999)}";

    /// <summary>A private field of the program's object (a page's x:Name element, a drawable's data, a constant).</summary>
    public static T Field<T>(object owner, string name) =>
        (T)(owner as Type ?? owner.GetType()).GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic)!.GetValue(owner is Type ? null : owner);

    /// <summary>A loopback port nothing listens on.</summary>
    public static int FreePort()
    {
        // Binding to port 0 makes the OS choose a port, which Stop releases again.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>
    /// Runs a test's steps as MAUI runs UI code on its one UI thread: what the app awaits there resumes one piece at
    /// a time, never beside other UI work (the stand-in host has no UI thread; view models rely on this, e.g. the
    /// statistics pages fill one cache from five loads awaited together).
    /// </summary>
    public static Task OnUiThread(Func<Task> steps) =>
        Task.Factory.StartNew(steps, CancellationToken.None, TaskCreationOptions.None, UiThread).Unwrap();

    /// <summary>
    /// One exclusive scheduler for all tests: only one of its tasks runs at a time.
    /// </summary>
    private static readonly TaskScheduler UiThread = new ConcurrentExclusiveSchedulerPair().ExclusiveScheduler;
}

/// <summary>What the program writes on the console from now on (its dialogs, snackbars and shares are lines there).</summary>
public sealed class ConsoleCapture : IDisposable
{
    /// <summary>
    /// Kept so Dispose can put the earlier writer back; use with using.
    /// </summary>
    private readonly TextWriter _before = Console.Out;
    private readonly StringWriter _said = new();

    public ConsoleCapture() => Console.SetOut(_said);

    /// <summary>Waits for a line that holds every part.</summary>
    public Task Said(params string[] parts) => AppFixture.Until(() => _said.ToString().Split('\n').Any(line => parts.All(line.Contains)));

    public void Dispose() => Console.SetOut(_before);
}

/// <summary>
/// Every test class in "app" shares one AppFixture, so one server and one app for the run.
/// </summary>
[CollectionDefinition("app")]
public sealed class AppCollection : ICollectionFixture<AppFixture> { }

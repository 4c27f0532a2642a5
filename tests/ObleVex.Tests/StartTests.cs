using LannoTro;
using LannoTro.ViewModels;
using LannoTro.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using ObleVex.Core.Models;
using ObleVex.Core.Services;
using Xunit;

namespace ObleVex.Tests;

/// <summary>
/// The start (issue 5): the program built by MauiProgram.CreateMauiApp() and started as the host does.
/// </summary>
[Collection("app")]
public class StartTests(AppFixture app)
{
    [Fact]
    public void Boot_LoadsCountries_ThenLoginAppears()
    {
        // The fixture started the program against the replacement and waited for the Login page.
        Assert.IsType<AppShell>(app.Window.Page);
        Assert.NotEmpty(app.Session.CachedCountries);

        // Every page the shell and the routes name resolves from the program's services.
        foreach (var page in typeof(MauiProgram).Assembly.GetTypes().Where(t => !t.IsAbstract && typeof(Page).IsAssignableFrom(t)))
            Assert.NotNull(app.Services.GetRequiredService(page));
    }

    [Fact]
    public async Task Boot_WithoutServer_Fails()
    {
        // A port with nothing behind it, so every call the boot makes is refused.
        var closedPort = AppFixture.FreePort();
        // Building a second MauiApp replaces both current-application slots. They are restored in
        // finally so the fixture's app still serves the other tests of the collection.
        var (current, platform) = (Application.Current, IPlatformApplication.Current);
        try
        {
            var mauiApp = MauiProgram.CreateMauiApp();
            // Set before the boot runs, so its calls go to the closed port instead of the
            // replacement server.
            mauiApp.Services.GetRequiredService<UploadSettings>().BaseAddress = $"http://127.0.0.1:{closedPort}/";
            mauiApp.Services.GetRequiredService<IApplication>(); // the App: its resources colour the error snackbar

            // The splash page's own boot, without the page: on failure the page waits 15 s and quits the app.
            var boot = mauiApp.Services.GetRequiredService<SplashPageViewModel>();

            Assert.False(await boot.StartBootProcessAsync());
            // A failed boot leaves the country cache empty.
            Assert.Empty(mauiApp.Services.GetRequiredService<ISessionService>().CachedCountries);
        }
        finally
        {
            (Application.Current, IPlatformApplication.Current) = (current, platform);
        }
    }
}

using System.Net;
using System.Net.Sockets;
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
public class StartTests
{
    [Fact]
    public async Task Boot_LoadsCountries_ThenLoginAppears()
    {
        var server = ObleVexServer.ServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
        await server.StartAsync();
        try
        {
            var mauiApp = MauiProgram.CreateMauiApp();
            mauiApp.Services.GetRequiredService<UploadSettings>().BaseAddress = server.Urls.First() + "/";

            var window = MauiHost.Program.Start(mauiApp);

            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (Shell.Current?.CurrentPage is not LoginView && DateTime.UtcNow < deadline)
            {
                await Task.Delay(100);
            }

            Assert.IsType<AppShell>(window.Page);
            Assert.IsType<LoginView>(Shell.Current.CurrentPage);
            Assert.NotEmpty(mauiApp.Services.GetRequiredService<ISessionService>().CachedCountries);
        }
        finally
        {
            await server.StopAsync();
        }
    }

    [Fact]
    public async Task Boot_WithoutServer_Fails()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var mauiApp = MauiProgram.CreateMauiApp();
        mauiApp.Services.GetRequiredService<UploadSettings>().BaseAddress = $"http://127.0.0.1:{closedPort}/";
        mauiApp.Services.GetRequiredService<IApplication>(); // the App: its resources colour the error snackbar

        // The splash page's own boot, without the page: on failure the page waits 15 s and quits the app.
        var boot = mauiApp.Services.GetRequiredService<SplashPageViewModel>();

        Assert.False(await boot.StartBootProcessAsync());
        Assert.Empty(mauiApp.Services.GetRequiredService<ISessionService>().CachedCountries);
    }
}

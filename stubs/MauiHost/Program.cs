// Stands in for the Windows host of a .NET MAUI app (the WinUI application, MauiWinUIApplication and
// MauiWinUIWindow): it builds the app with LannoTro.MauiProgram.CreateMauiApp(), takes the application
// from its services, creates its window, starts it, shows the window's page and stays up until stopped
// (Ctrl+C or SIGTERM). The app's Tracer lines and the stand-in's page, navigation and dialog lines go
// to standard output.

using System.Runtime.InteropServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.LifecycleEvents;

namespace MauiHost;

public static class Program
{
    public static void Main()
    {
        // The UI thread: everything the app does on the main thread runs here, one piece at a time.
        using var loop = new UiLoop();
        Console.CancelKeyPress += (sender, e) => { e.Cancel = true; loop.Stop(); };
        using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; loop.Stop(); });

        loop.Post(_ =>
        {
            Start(LannoTro.MauiProgram.CreateMauiApp());
            Console.WriteLine("MauiHost: running (Ctrl+C to stop)");
        }, null);
        loop.Run();
        Console.WriteLine("MauiHost: stopped");
    }

    /// <summary>
    /// What Windows does once the app is built: the platform application becomes current, the app
    /// creates its window, the native window is created (OnWindowCreated lifecycle event), then the
    /// window is created (Application.OnStart) and activated (its page appears).
    /// </summary>
    public static Microsoft.Maui.Controls.Window Start(MauiApp mauiApp)
    {
        var application = mauiApp.Services.GetRequiredService<IApplication>();
        IPlatformApplication.Current = new HostApplication(mauiApp.Services, application);

        var window = (Microsoft.Maui.Controls.Window)application.CreateWindow(new ActivationState(new MauiContext(mauiApp.Services)));

        var nativeWindow = new Microsoft.UI.Xaml.Window { Content = new Microsoft.UI.Xaml.FrameworkElement() };
        window.Handler = new Microsoft.Maui.Handlers.WindowHandler(nativeWindow);
        mauiApp.Services.GetRequiredService<ILifecycleEventService>()
            .InvokeEvents<WindowsLifecycle.OnWindowCreated>(nameof(WindowsLifecycle.OnWindowCreated), onWindowCreated => onWindowCreated(nativeWindow));

        ((IWindow)window).Created();
        ((IWindow)window).Activated();

        return window;
    }

    private sealed class HostApplication(IServiceProvider services, IApplication application) : IPlatformApplication
    {
        public IServiceProvider Services { get; } = services;

        public IApplication Application { get; } = application;
    }

    /// <summary>The host's one UI loop (WinUI's dispatcher queue): work posted from any thread runs on it in order.</summary>
    private sealed class UiLoop : SynchronizationContext, IDisposable
    {
        private readonly System.Collections.Concurrent.BlockingCollection<(SendOrPostCallback Work, object? State)> _queue = new();

        public override void Post(SendOrPostCallback d, object? state)
        {
            try { _queue.Add((d, state)); }
            catch (InvalidOperationException) { } // stopped: the window is gone
        }

        public void Run()
        {
            SetSynchronizationContext(this);
            Microsoft.Maui.ApplicationModel.MainThread.UseLoop(this);
            foreach (var (work, state) in _queue.GetConsumingEnumerable())
                work(state);
        }

        public void Stop() => _queue.CompleteAdding();

        public void Dispose() => _queue.Dispose();
    }
}

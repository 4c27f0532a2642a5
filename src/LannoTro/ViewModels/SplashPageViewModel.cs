/*
 * Runs the splash screen's startup checks and first data load while reporting progress to a
 * bindable value. The view calls StartBootProcessAsync, which stops early if a MediaPlayer cannot
 * be created or the device is offline, and otherwise loads the country list into the session
 * service's cache. While that request is pending, a background loop moves the progress value
 * toward 0.9. The loop is cancelled once the response arrives, and success sets progress to 1.0.
 * Failures return false, and most of them also show an error snackbar.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Languages;
using ObleVex.Core.Models.Requests;
using ObleVex.Core.Models.Responses;
using ObleVex.Core.Services;
using LannoTro.Services;
using Windows.Media.Playback;

namespace LannoTro.ViewModels;

public partial class SplashPageViewModel : ObservableObject
{
    private const string LogCtx = "SplashPageViewModel";

    private readonly IConnectivityProvider _connectivityProvider;
    private readonly ISessionService _sessionService;
    private readonly ICountriesInfoService _countriesInfoService;
    private readonly IAlertService _alertService;
    private readonly IServiceErrorHandler _errorHandler;

    [ObservableProperty] private double downloadProgress;

    [ObservableProperty] private bool isOnline;

    public SplashPageViewModel(
        IConnectivityProvider connectivityProvider,
        ISessionService sessionService,
        ICountriesInfoService countriesInfoService,
        IAlertService alertService,
        IServiceErrorHandler errorHandler)
    {
        _connectivityProvider = connectivityProvider;
        _sessionService = sessionService;
        _countriesInfoService = countriesInfoService;
        _alertService = alertService;
        _errorHandler = errorHandler;

        IsOnline = _connectivityProvider.IsConnected;
        // IsOnline starts from the provider's state at construction and is kept current by this
        // handler afterwards.
        _connectivityProvider.ConnectivityChanged += OnConnectivityChanged;

        Tracer.Log(LogLevel.INFO, LogCategory.LOG_DEBUG, LogCtx, "Ctor");
    }

    private void OnConnectivityChanged(object sender, bool isConnected)
    {
        // The event may be raised off the UI thread, so the bound property is updated on the main
        // thread.
        MainThread.BeginInvokeOnMainThread(() => { IsOnline = isConnected; });
    }

    public async Task<bool> StartBootProcessAsync()
    {
        Tracer.Log(LogLevel.DEBUG, LogCategory.LOG_UI, LogCtx, "StartBootProcessAsync called");

        // Guard temprano: sin la función opcional de Windows Media no se puede crear un MediaPlayer,
        // así que se aborta el arranque.
        if (!IsWindowsMediaAvailable())
        {
            Tracer.Log(LogLevel.ERROR, LogCategory.LOG_UI, LogCtx, "Windows media feature missing: boot aborted");
            await _alertService.ShowErrorSnackbar(Language.UI_MediaFeatureMissingText);
            return false;
        }

        // Being offline returns false without showing any alert from here.
        if (!IsOnline)
        {
            Tracer.Log(LogLevel.DEBUG, LogCategory.LOG_UI, LogCtx, "Connectivity check failed");
            return false;
        }

        // Progress<T> posts callbacks to the synchronization context captured at creation, so
        // DownloadProgress is set on that context.
        IProgress<double> progressReporter = new Progress<double>(v => DownloadProgress = v);

        try
        {
            // The country load fills the 0.0 to 0.9 part of the bar, and the last step to 1.0 is
            // reported only after it succeeds.
            if (!await LoadCountriesToCacheAsync(progressReporter, 0.0, 0.9))
            {
                return false;
            }

            progressReporter.Report(1.0);
            // A short pause keeps the full bar visible before true is returned.
            await Task.Delay(150);

            return true;
        }
        catch (Exception ex)
        {
            Tracer.Log(LogLevel.ERROR, LogCategory.LOG_EXCEPTION, LogCtx, $"Boot process FAILED: {ex.GetType().Name}: {ex.Message}");
            await _alertService.ShowErrorSnackbar(Language.UI_ErrorUnexpectedText);
            return false;
        }
    }

    private static bool IsWindowsMediaAvailable()
    {
        try
        {
            // Constructing and disposing a player is the whole probe. Any exception counts as
            // unavailable and is logged with its HResult.
            using var probe = new MediaPlayer();
            return true;
        }
        catch (Exception ex)
        {
            Tracer.Log(LogLevel.ERROR, LogCategory.LOG_UI, LogCtx, $"MediaPlayer creation failed: {ex.GetType().Name}: 0x{ex.HResult:X8} {ex.Message}");
            return false;
        }
    }

    private async Task<bool> LoadCountriesToCacheAsync(
        IProgress<double> progress, double from, double to)
    {
        using var simulationCts = new CancellationTokenSource();
        try
        {
            progress.Report(from);

            var request = new CountriesRequest { Keyauth = "00000000-0000-0000-0000-000000000000" }; // AnonymousKeyAuth

            // The discarded task runs alongside the request until simulationCts is cancelled, and
            // it never reports a value past 'to'.
            _ = SimulateProgressWhileWaitingAsync(progress, from, to, simulationCts.Token);

            var result = await _countriesInfoService.GetCountriesAsync(request);
            // Cancelling right after the response stops simulated updates before the real outcome
            // is reported.
            simulationCts.Cancel();

            // When the handler returns true it has already dealt with the error, so only the
            // progress is reset and no snackbar is shown.
            if (await _errorHandler.HandleTechnicalErrorAsync(result))
            {
                Tracer.Log(LogLevel.WARNING, LogCategory.LOG_WSERRORS, LogCtx, "Countries not loaded: technical error already reported");
                progress.Report(0.0);
                return false;
            }

            // Only an OK return code with non-null data fills the cache; any other response falls
            // through to the generic error.
            if (result is { RetCode: ReturnCode.OPERATION_OK, Data: not null })
            {
                _sessionService.CachedCountries = result.Data;
                Tracer.Log(LogLevel.DEBUG, LogCategory.LOG_WSERRORS, LogCtx, $"Countries loaded: {result.Data.Count} items");
                progress.Report(to);
                return true;
            }

            progress.Report(0.0);
            await _alertService.ShowErrorSnackbar(Language.UI_ErrorUnexpectedText);
            return false;
        }
        catch (Exception ex)
        {
            Tracer.Log(LogLevel.ERROR, LogCategory.LOG_WSERRORS, LogCtx, $"Exception during LoadCountries: {ex.Message}");
            simulationCts.Cancel();
            progress.Report(0.0);
            await _alertService.ShowErrorSnackbar(Language.UI_ErrorUnexpectedText);
            return false;
        }
        finally
        {
            // The finally block runs on every exit, so the simulation loop stops on each return
            // path.
            simulationCts.Cancel();
        }
    }

    private static async Task SimulateProgressWhileWaitingAsync(
        IProgress<double> progress, double from, double to, CancellationToken token)
    {
        var current = from;

        try
        {
            while (!token.IsCancellationRequested)
            {
                // Cancelling the token makes Delay throw TaskCanceledException, which ends the
                // loop quietly in the empty catch.
                await Task.Delay(150, token);

                // Each tick closes 6% of the remaining gap, so the bar slows down and never
                // reaches 'to'. From 0.0 toward 0.9 it reads 0.054, then about 0.105.
                current += (to - current) * 0.06;
                progress.Report(current);
            }
        }
        catch (TaskCanceledException)
        {
        }
    }
}

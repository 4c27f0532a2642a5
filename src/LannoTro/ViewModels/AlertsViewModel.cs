/*
 * Loads the current user's alerts into an observable collection for display. InitializeAsync
 * raises IsLoadingAlerts around LoadAlertsAsync, which queries the login service with the
 * session's unique id and replaces the collection's contents. A failure is logged, empties the
 * list and shows a server-error snackbar. A separate command navigates to the consumption page.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Languages;
using ObleVex.Core.Models.Responses;
using ObleVex.Core.Services;
using LannoTro.Services;

namespace LannoTro.ViewModels;

public partial class AlertsViewModel : ObservableObject
{
    private const string LogCtx = nameof(AlertsViewModel);

    private readonly ISessionService _sessionService;
    private readonly ILoginService _loginService;
    private readonly IAlertService _alertService;
    private readonly IServiceErrorHandler _errorHandler;

    [ObservableProperty]
    private bool isLoadingAlerts;

    public ObservableCollection<UserAlerts> Alerts { get; } = new();

    public AlertsViewModel(
        IServiceErrorHandler errorHandler,
        ISessionService sessionService,
        ILoginService loginService,
        IAlertService alertService)
    {
        _errorHandler = errorHandler;
        _sessionService = sessionService;
        _loginService = loginService;
        _alertService = alertService;

        Tracer.Log(LogLevel.Info, LogCategory.Processing, LogCtx, "Initialized");
    }

    public async Task InitializeAsync()
    {
        IsLoadingAlerts = true;
        await LoadAlertsAsync();
        IsLoadingAlerts = false;
    }

    private async Task LoadAlertsAsync()
    {
        try
        {
            var result = await _loginService.GetAlerts(_sessionService.UniqueId);

            // When the handler takes over a technical error, the existing alerts are kept rather
            // than cleared.
            if (await _errorHandler.HandleTechnicalErrorAsync(result))
                return;

            // Clearing and refilling updates the list in place, so bound views keep the same
            // collection instance; a null Data leaves the list empty.
            Alerts.Clear();
            if (result?.Data != null)
            {
                foreach (var alert in result.Data)
                    Alerts.Add(alert);
            }
        }
        catch (Exception ex)
        {
            Tracer.Log(LogLevel.Error, LogCategory.UI, LogCtx, $"Error loading alerts: {ex.Message}");
            Alerts.Clear();
            await _alertService.ShowErrorSnackbar(Language.UI_ErrorServerText, durationSeconds: 30);
        }
    }

    [RelayCommand]
    private async Task Consumption()
    {
        Tracer.Log(LogLevel.Debug, LogCategory.Processing, LogCtx, "Navigating to Consumption");
        // The leading double slash makes this an absolute Shell route, replacing the navigation
        // stack instead of pushing a page onto it.
        await Shell.Current.GoToAsync("//Consumption");
    }
}

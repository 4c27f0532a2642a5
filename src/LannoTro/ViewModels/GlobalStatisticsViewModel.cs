/*
 * Fetches the category breakdown and the per-extension breakdowns of the Image and Multimedia
 * categories in parallel, then keeps the three lists in memory. On each pill selection it colours
 * the chosen list and hands it to DonutCard along with its summed size. A separate listener copies
 * the navigation chrome's bottom-bar flag into ShowCompactPills. AttachChromeListener and
 * DetachChromeListener must be called in pairs, because each attach adds one more subscription. A
 * refusal from one call turns into an empty list, while an exception from any call aborts the
 * whole load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using LannoTro.Services;
using LannoTro.ViewModels.Components;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Languages;
using ObleVex.Core.Models;
using ObleVex.Core.Models.Requests;
using ObleVex.Core.Models.Responses;
using ObleVex.Core.Services;

namespace LannoTro.ViewModels;

/// <summary>
/// ViewModel for GlobalStatisticsPage. Drives the donut of the user's stored files: per category
/// (Global), or per extension inside the Image or the Multimedia category. All three are loaded
/// on arrival; switching between them is served from memory.
/// </summary>
public partial class GlobalStatisticsViewModel : ObservableObject
{
    private const string LogCtx = nameof(GlobalStatisticsViewModel);
    private const string ImageCategory = "Image";
    private const string MultimediaCategory = "Multimedia";

    private readonly IAlertService _alertService;
    private readonly ISessionService _sessionService;
    private readonly IStatisticsService _statisticsService;
    // Seeds ShowCompactPills; subsequent updates arrive via INavigationChromeService.ChromeChanged.
    private readonly INavigationChromeService _navigationChromeService;
    private readonly IServiceErrorHandler _errorHandler;

    private List<IDonutChartItem> _globalItems = new();
    private List<IDonutChartItem> _imageItems = new();
    private List<IDonutChartItem> _multimediaItems = new();

    /// <summary>
    /// Six colour pairs are used in turn, and the second colour of each pair is the one taken in
    /// the dark theme.
    /// </summary>
    private static readonly (string Normal, string HighContrast)[] SlicePalette =
    [
        ("#0D47A1", "#90CAF9"),
        ("#43A047", "#81C784"),
        ("#E6A700", "#F2C14E"),
        ("#AD1457", "#F48FB1"),
        ("#00838F", "#80DEEA"),
        ("#6A1B9A", "#CE93D8"),
    ];

    public DonutCardViewModel DonutCard { get; } = new();

    [ObservableProperty]
    public partial bool IsBusy { get; set; }

    [ObservableProperty]
    public partial bool ShowCompactPills { get; set; }

    [ObservableProperty]
    public partial bool IsGlobalSelected { get; set; } = true;

    [ObservableProperty]
    public partial bool IsImagesSelected { get; set; }

    [ObservableProperty]
    public partial bool IsAudioVideoSelected { get; set; }

    public GlobalStatisticsViewModel(
        IAlertService alertService,
        ISessionService sessionService,
        IStatisticsService statisticsService,
        INavigationChromeService navigationChromeService,
        IServiceErrorHandler errorHandler)
    {
        _alertService = alertService;
        _sessionService = sessionService;
        _statisticsService = statisticsService;
        _navigationChromeService = navigationChromeService;
        _errorHandler = errorHandler;

        ShowCompactPills = _navigationChromeService.ShowBottomBar;
    }

    /// <summary>
    /// The current value is read before subscribing, so a change made while the page was away shows
    /// at once.
    /// </summary>
    public void AttachChromeListener()
    {
        ShowCompactPills = _navigationChromeService.ShowBottomBar;
        _navigationChromeService.ChromeChanged += OnChromeChanged;
    }

    public void DetachChromeListener()
    {
        _navigationChromeService.ChromeChanged -= OnChromeChanged;
    }

    private void OnChromeChanged()
    {
        ShowCompactPills = _navigationChromeService.ShowBottomBar;
    }

    /// <summary>
    /// Loads the category statistics and the extension statistics of the Image and Multimedia
    /// categories, then shows the selected one.
    /// </summary>
    public async Task LoadAllStatisticsAsync()
    {
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            // All three requests start before any is awaited, so they run together. The .Result
            // reads below do not block, because WhenAll has already completed every task.
            var global = FetchCategoriesAsync();
            var images = FetchExtensionsAsync(ImageCategory);
            var multimedia = FetchExtensionsAsync(MultimediaCategory);

            await Task.WhenAll(global, images, multimedia);

            _globalItems = global.Result;
            _imageItems = images.Result;
            _multimediaItems = multimedia.Result;

            ShowSelection();
        }
        catch (Exception ex)
        {
            // If any fetch throws, WhenAll rethrows and none of the three cached lists is
            // replaced, so the donut keeps what it showed before.
            Tracer.Log(LogLevel.Error, LogCategory.Exception, LogCtx, $"Error loading global statistics: {ex.Message}");
            await _alertService.ShowErrorSnackbar(Language.UI_ErrorServerText);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private Task<List<IDonutChartItem>> FetchCategoriesAsync() =>
        ItemsAsync(_statisticsService.GetUserCategoryStatisticsAsync(new StatsRequest { Keyauth = _sessionService.UniqueId }));

    private Task<List<IDonutChartItem>> FetchExtensionsAsync(string category) =>
        ItemsAsync(_statisticsService.GetExtensionStatsByCategory(new CategoryStatsRequest { Keyauth = _sessionService.UniqueId, CategoryName = category }));

    /// <summary>The donut items of a statistics answer; none after a technical error (already reported) or a refusal.</summary>
    private async Task<List<IDonutChartItem>> ItemsAsync<T>(Task<ServiceListResult<T>> call)
    {
        var response = await call;
        if (await _errorHandler.HandleTechnicalErrorAsync(response))
            return new();
        // A refusal (a RetCode other than OPERATION_OK) or missing data also yields an empty list.
        // Cast requires each T to implement IDonutChartItem; otherwise the enumeration throws and
        // the load's catch reports it.
        return response is { RetCode: ReturnCode.OPERATION_OK, Data: not null } ? response.Data.Cast<IDonutChartItem>().ToList() : new();
    }

    [RelayCommand] private void SelectGlobal() => Select(0);
    [RelayCommand] private void SelectImages() => Select(1);
    [RelayCommand] private void SelectAudioVideo() => Select(2);

    /// <summary>
    /// Exactly one flag ends up true for slots 0 to 2, and ShowSelection reads the flags rather
    /// than the slot.
    /// </summary>
    private void Select(int slot)
    {
        IsGlobalSelected = slot == 0;
        IsImagesSelected = slot == 1;
        IsAudioVideoSelected = slot == 2;
        ShowSelection();
    }

    /// <summary>Puts the selected statistics in the donut, coloured for the current theme.</summary>
    private void ShowSelection()
    {
        // The image flag is checked first, then audio/video. With neither set, the category list
        // is shown.
        var items = IsImagesSelected ? _imageItems : IsAudioVideoSelected ? _multimediaItems : _globalItems;
        bool highContrast = Application.Current?.RequestedTheme == AppTheme.Dark;

        for (int i = 0; i < items.Count; i++)
        {
            // The colour index wraps: with eight items, items 6 and 7 reuse the first two pairs (6
            // % 6 = 0, 7 % 6 = 1). The colours are written into the cached items themselves, so
            // reselecting after a theme change recolours them.
            var colors = SlicePalette[i % SlicePalette.Length];
            items[i].ColorHex = highContrast ? colors.HighContrast : colors.Normal;
        }

        DonutCard.ReplaceItems(items);
        // The centre figure is the sum of TotalWeight over the shown items, formatted as a byte
        // size. An empty list sums to 0.
        DonutCard.CenterValueDisplay = ByteSizeFormatter.Format(items.Sum(i => i.TotalWeight));
        DonutCard.CenterValueLabel = IsGlobalSelected
            ? Language.UI_GlobalStatisticsTotalUsedSpaceLabel
            : Language.UI_GlobalStatisticsCategoryTotalUsedSpaceLabel;
    }

    [RelayCommand]
    private async Task GoBack()
    {
        // ".." pops one page off the Shell navigation stack.
        await Shell.Current.GoToAsync("..");
    }
}

/*
 * Loads the storage summary for the current session and turns it into bar segments, legend entries
 * and an over-quota warning for a storage card. InitializeAsync wraps LoadStorageSummaryAsync with
 * IsBusy. The loader fetches the summary and builds up to two slices per pool: the used part and
 * the unused remainder. It adds one legend slice for free space and publishes everything on the
 * main thread. Each slice built is kept in _activeSlices with a palette marker, so the
 * theme-change handler can recolor those same objects without fetching again.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObleVex.Core.Models.Requests;
using ObleVex.Core.Services;
using LannoTro.Services;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Models;
using ObleVex.Core.Models.Responses;
using LannoTro.ViewModels.Components;

using ObleVex.Core.Languages;
using ObleVex.Core.Helpers;

using Microsoft.Maui.ApplicationModel;
using MAUI = Microsoft.Maui.Controls;

namespace LannoTro.ViewModels;

public partial class ConsumptionViewModel : ObservableObject
{
    private const string LogCtx = "ConsumptionViewModel";
    private readonly ISessionService _sessionService;
    private readonly IStorageStatisticsService _storageStatisticsService;
    private readonly IAlertService _alertService;

    private readonly IServiceErrorHandler _errorHandler;

    [ObservableProperty]
    public partial bool IsBusy { get; set; } = false;

    [ObservableProperty]
    public partial bool IsDataReady { get; set; } = false;

    [ObservableProperty]
    public partial bool HasOverQuota { get; set; }

    [ObservableProperty]
    public partial string? OverQuotaMessage { get; set; }

    /// <summary>
    /// One color pair per pool, indexed in the same order as the label, byte and percentage arrays
    /// in the loader: free base, rewarded, paid. The second color of each pair is used when the app
    /// theme is Dark.
    /// </summary>
    private static readonly (string Normal, string HighContrast)[] StoragePalette =
    [
        ("#0D47A1", "#90CAF9"),
        ("#43A047", "#81C784"),
        ("#E6A700", "#F2C14E"),
    ];

    private static readonly (string Normal, string HighContrast) ResidualColor =
        ("#5C5C5C", "#B0B0B0");

    /// <summary>
    /// Stored with residual and free slices in _activeSlices in place of a real palette index, so
    /// OnRequestedThemeChanged knows to use ResidualColor instead of StoragePalette.
    /// </summary>
    private const int ResidualPaletteIndex = -1;

    public BarCardViewModel StorageCard { get; } = new();

    /// <summary>
    /// Holds the slices from the last successful load, each with its palette position or the
    /// residual marker. It is cleared and refilled on each load and read by the theme handler.
    /// </summary>
    private readonly List<(StorageSlice Slice, int PaletteIndex)> _activeSlices = new();

    public ConsumptionViewModel(IServiceErrorHandler errorHandler, ISessionService sessionService, IStorageStatisticsService storageStatisticsService, IAlertService alertService)
    {
        _errorHandler = errorHandler;
        _sessionService = sessionService;
        _storageStatisticsService = storageStatisticsService;
        _alertService = alertService;

        // A theme change recolors the slices already built rather than reloading the summary.
        MAUI.Application.Current!.RequestedThemeChanged += OnRequestedThemeChanged;
    }

    public async Task InitializeAsync()
    {
        IsBusy = true;
        
        await LoadStorageSummaryAsync();

        // IsBusy is cleared when the load returns, including an early return on a technical error
        // or a caught exception. The card update is only queued to the main thread, so IsDataReady
        // may turn true after IsBusy is already false.
        IsBusy = false;
    }

    private async Task LoadStorageSummaryAsync()
    {
        try
        {
            var storageRequest = new SpaceDetailsRequest { Keyauth = _sessionService.UniqueId };
            ServiceSingleResult<StorageSummary>? response = await _storageStatisticsService.GetStorageSummary(storageRequest);

            // On a technical error nothing is rebuilt, and the card keeps whatever it showed
            // before.
            if (await _errorHandler.HandleTechnicalErrorAsync(response))
                return;

            if (response is not null && response.RetCode == ReturnCode.OPERATION_OK && response.Data is not null)
            {
                StorageSummary data = response.Data;
                bool highContrast = MAUI.Application.Current!.RequestedTheme == AppTheme.Dark;

                decimal[] poolPercs = [data.FreeAllocatedPerc, data.RewardedPerc, data.PaidPerc];
                decimal poolPercsTotal = poolPercs.Sum();
                decimal roundingDiff = 100m - poolPercsTotal;

                // Absorbs small rounding so the pools add up to 100. For example, 33.3 + 33.3 +
                // 33.3 = 99.9 gives a difference of 0.1, and the paid pool becomes 33.4. Larger
                // gaps are left as they are.
                if (Math.Abs(roundingDiff) <= 0.1m)
                    poolPercs[poolPercs.Length - 1] += roundingDiff;

                long[] poolBytes = [data.FreeAllocatedTotal, data.RewardedAllocatedTotal, data.PaidAllocatedTotal];
                long[] usedBytes = [data.UsedFreeAllocated, data.UsedRewardedAllocated, data.UsedPaidAllocated];
                decimal[] usedPercs = [data.UsedFreeAllocatedPerc, data.UsedRewardedAllocatedPerc, data.UsedPaidAllocatedPerc];

                string[] labels =
                [
                    Language.UI_ConsumptionSliceFreeBase,
                    Language.UI_ConsumptionSliceRewarded,
                    Language.UI_ConsumptionSlicePaid
                ];

                long usedBytesTotal = usedBytes.Sum();

                _activeSlices.Clear();
                var barSegments = new List<IDonutChartItem>();
                var legendItems = new List<IDonutChartItem>();

                for (int i = 0; i < labels.Length; i++)
                {

                    // The unused remainder of a pool is clamped at zero, so a pool used past its
                    // allocation gives no negative slice. For example, a 10% pool with 12% used
                    // gives a remainder of 0.
                    decimal residualPerc = Math.Max(0m, poolPercs[i] - usedPercs[i]);
                    long residualBytes = Math.Max(0, poolBytes[i] - usedBytes[i]);

                    // A used slice appears only when the pool has some usage, and it goes to both
                    // the bar and the legend.
                    if (usedBytes[i] != 0 || usedPercs[i] != 0m)
                    {
                        var usedSlice = new StorageSlice
                        {
                            DisplayName = labels[i],
                            Bytes = usedBytes[i],
                            SizeDisplay = ByteSizeFormatter.Format(usedBytes[i]),
                            PercentageValue = usedPercs[i],
                            ColorHex = highContrast ? StoragePalette[i].HighContrast : StoragePalette[i].Normal,
                            IsFreePortion = false
                        };

                        _activeSlices.Add((usedSlice, i));

                        barSegments.Add(usedSlice);
                        legendItems.Add(usedSlice);
                    }

                    // Residual slices are gray and go only to the bar. The legend instead gets the
                    // single free-space entry built below.
                    if (residualBytes != 0 || residualPerc != 0)
                    {
                        var residualSlice = new StorageSlice
                        {
                            DisplayName = labels[i],
                            Bytes = residualBytes,
                            SizeDisplay = ByteSizeFormatter.Format(residualBytes),
                            PercentageValue = residualPerc,
                            ColorHex = highContrast ? ResidualColor.HighContrast : ResidualColor.Normal,
                            IsFreePortion = true
                        };

                        _activeSlices.Add((residualSlice, ResidualPaletteIndex));
                        barSegments.Add(residualSlice);
                    }
                }

                // The free-space slice goes only to the legend, never to the bar.
                bool hasEarnedSpace = data.Free != 0 || data.FreePerc != 0m;

                if (hasEarnedSpace)
                {
                    var freeSlice = new StorageSlice
                    {
                        DisplayName = Language.UI_ConsumptionSliceAvailable,
                        Bytes = data.Free,
                        SizeDisplay = ByteSizeFormatter.Format(data.Free),
                        PercentageValue = data.FreePerc,
                        ColorHex = highContrast ? ResidualColor.HighContrast : ResidualColor.Normal,
                        IsFreePortion = true
                    };

                    _activeSlices.Add((freeSlice, ResidualPaletteIndex));
                    legendItems.Add(freeSlice);
                }

                // Overquota
                long overQuotaBytes = Math.Max(0, usedBytesTotal - data.TotalAllocated);

                // Over-quota is total used bytes minus TotalAllocated, clamped at zero. For
                // example, 12 GB used of 10 GB allocated gives 2 GB. The bound properties are set
                // inside this main-thread callback because the method resumes after awaits.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    StorageCard.ReplaceItems(barSegments, legendItems);
                    StorageCard.FreeValueDisplay = ByteSizeFormatter.Format(data.Free);
                    StorageCard.FreeValueLabel = string.Format(Language.UI_ConsumptionFreeSpaceOfTotal, ByteSizeFormatter.Format(data.TotalAllocated));
                    StorageCard.FreePercValue = data.FreePerc;
                    HasOverQuota = overQuotaBytes > 0;
                    OverQuotaMessage = overQuotaBytes > 0
                        ? string.Format(Language.UI_ConsumptionOverQuotaText, ByteSizeFormatter.Format(overQuotaBytes))
                        : string.Empty;

                    IsDataReady = true;
                });
            }
        }
        catch (Exception ex)
        {
            // Any exception while fetching or building is logged and reported with a snackbar that
            // shows the server-error text and has no action.
            Tracer.Log(LogLevel.Error, LogCategory.General, LogCtx, $"Error loading storage summary: {ex.Message}");

            await _alertService.ShowErrorSnackbar(
                        Language.UI_ErrorServerText,
                        null, // actionText
                        null, // action
                        30
                        );
        }
    }

    /// <summary>
    /// Refreshes the card's free percentage even before any data has loaded. It then recolors each
    /// stored slice in place for the new theme.
    /// </summary>
    private void OnRequestedThemeChanged(object? sender, AppThemeChangedEventArgs e)
    {
        StorageCard.RefreshFreePercValue();

        if (_activeSlices.Count == 0)
            return;

        bool highContrast = e.RequestedTheme == AppTheme.Dark;

        foreach ((StorageSlice slice, int index) in _activeSlices)
        {
            // Slices carrying the residual marker get the gray pair; all others look up
            // StoragePalette by their pool position.
            slice.ColorHex = index == ResidualPaletteIndex
                ? (highContrast ? ResidualColor.HighContrast : ResidualColor.Normal)
                : (highContrast ? StoragePalette[index].HighContrast : StoragePalette[index].Normal);
        }
    }
}

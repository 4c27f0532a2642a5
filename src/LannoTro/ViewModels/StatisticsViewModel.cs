/*
 * Runs three statistics tiles that each navigate to a Shell route, so that only one navigation
 * runs at a time. Each command passes a setter for its own busy flag, plus a route, to a shared
 * helper. The helper refuses to start while any flag is set, raises the flag, waits briefly,
 * navigates, then clears the flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;

namespace LannoTro.ViewModels;

public partial class StatisticsViewModel : ObservableObject
{
    /// <summary>
    /// Each flag re-notifies the aggregate and the other two tiles' computed properties, because
    /// they are derived from it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAnyStatisticsNavigationInProgress))]
    [NotifyPropertyChangedFor(nameof(IsTemporalTileInteractable))]
    [NotifyPropertyChangedFor(nameof(IsTagTileInteractable))]
    public partial bool IsNavigatingGlobal { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAnyStatisticsNavigationInProgress))]
    [NotifyPropertyChangedFor(nameof(IsGlobalTileInteractable))]
    [NotifyPropertyChangedFor(nameof(IsTagTileInteractable))]
    public partial bool IsNavigatingTemporal { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAnyStatisticsNavigationInProgress))]
    [NotifyPropertyChangedFor(nameof(IsGlobalTileInteractable))]
    [NotifyPropertyChangedFor(nameof(IsTemporalTileInteractable))]
    public partial bool IsNavigatingTag { get; set; }

    public bool IsAnyStatisticsNavigationInProgress => IsNavigatingGlobal || IsNavigatingTemporal || IsNavigatingTag;
    /// <summary>
    /// A tile stays interactable during its own navigation; with IsNavigatingGlobal true, only the
    /// temporal and tag tiles turn false.
    /// </summary>
    public bool IsGlobalTileInteractable => !IsNavigatingTemporal && !IsNavigatingTag;
    public bool IsTemporalTileInteractable => !IsNavigatingGlobal && !IsNavigatingTag;
    public bool IsTagTileInteractable => !IsNavigatingGlobal && !IsNavigatingTemporal;

    private async Task NavigateToStatisticsSectionAsync(Action<bool> setLoading, string route)
    {
        // Checks all three flags, so a tap on any tile during any navigation does nothing.
        if (IsAnyStatisticsNavigationInProgress)
            return;

        setLoading(true);

        await Task.Delay(50);

        try
        {
            // Without a current Shell nothing navigates, and the flag is simply toggled back off.
            if (Shell.Current != null)
                await Shell.Current.GoToAsync(route);
        }
        finally
        {
            // Runs even when GoToAsync throws, so no tile stays disabled; the exception still
            // propagates.
            setLoading(false);
        }
    }

    [RelayCommand]
    Task NavigateToGlobalStatistics() => NavigateToStatisticsSectionAsync(v => IsNavigatingGlobal = v, "GlobalStatistics");

    [RelayCommand]
    Task NavigateToTemporalStatistics() => NavigateToStatisticsSectionAsync(v => IsNavigatingTemporal = v, "TrendsStatistics");

    [RelayCommand]
    Task NavigateToTagStatistics() => NavigateToStatisticsSectionAsync(v => IsNavigatingTag = v, "TagStatistics");
}

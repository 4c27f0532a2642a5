using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using ObleVex.Core.Graphics.Drawables;
using ObleVex.Core.Models;

namespace LannoTro.ViewModels.Components;

/// <summary>
/// ViewModel for a SegmentedBarDrawable chart card.
/// Caller supplies both the bar segments and a dedicated legend collection.
/// </summary>
public partial class BarCardViewModel : ObservableObject
{
    /// <summary>
    /// The drawable is created once and kept for the card's lifetime, so a view can bind to it
    /// before any data arrives.
    /// </summary>
    public SegmentedBarDrawable Drawable { get; } = new();
    public ObservableCollection<IDonutChartItem> Items { get; } = new();

    [ObservableProperty]
    private string freeValueDisplay = string.Empty;

    [ObservableProperty]
    private string freeValueLabel = string.Empty;

    [ObservableProperty]
    private decimal freePercValue;

    public void ReplaceItems(IEnumerable<IDonutChartItem> items)
    {
        // The sequence is materialized once because the same list is read twice, as bar segments
        // and as legend.
        var list = items as IReadOnlyCollection<IDonutChartItem> ?? items.ToList();
        ReplaceItems(list, list);
    }

    public void ReplaceItems(IEnumerable<IDonutChartItem> barSegments, IEnumerable<IDonutChartItem> legendItems)
    {
        Items.Clear();
        foreach (var item in legendItems)
            Items.Add(item);

        // ToList takes a copy, so later changes to the caller's sequence don't alter the drawn
        // segments.
        Drawable.Statistics = barSegments.ToList();

        // NOTE: do NOT compute FreePercValue here. Caller must set it
        // right after, so the segment-width transition animation can start
        // from the previous value.
    }

    /// <summary>
    /// Force a NotifyPropertyChanged for FreePercValue so the card
    /// restarts its bar animation. Use when the value hasn't changed but
    /// you want the bar to re-animate (e.g. after loading is hidden).
    /// </summary>
    public void RefreshFreePercValue()
    {
        // Notifies even when the value is unchanged, because the generated setter raises nothing
        // when the new value equals the old one.
        OnPropertyChanged(nameof(FreePercValue));
    }
}

using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using ObleVex.Core.Graphics.Drawables;
using ObleVex.Core.Models;

namespace LannoTro.ViewModels.Components;

/// <summary>
/// ViewModel for a DonutChartDrawable chart card.
/// </summary>
public partial class DonutCardViewModel : ObservableObject
{
    public DonutChartDrawable Drawable { get; } = new();
    public ObservableCollection<IDonutChartItem> Items { get; } = new();

    [ObservableProperty]
    private string centerValueDisplay = string.Empty;

    [ObservableProperty]
    private string centerValueLabel = string.Empty;

    /// <summary>
    /// Replaces the chart's items with the provided collection, refreshing the drawable's statistics.
    /// </summary>
    public void ReplaceItems(IEnumerable<IDonutChartItem> items)
    {
        Items.Clear();
        foreach (var item in items)
            Items.Add(item);

        // The drawable gets a snapshot of Items, not the observable collection itself.
        Drawable.Statistics = [.. Items];
        // Empty input, or items that all have AbsoluteValue 0, sets HasData to false.
        HasData = Items.Count > 0 && Items.Any(i => i.AbsoluteValue > 0);
    }

    /// <summary>
    /// Starts true so the card doesn't show its empty state before the first ReplaceItems.
    /// </summary>
    [ObservableProperty]
    private bool hasData = true;
}

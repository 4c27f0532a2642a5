using CommunityToolkit.Mvvm.ComponentModel;

namespace ObleVex.Core.Models.Responses;

/// <summary>
/// Represents a slice of storage shown in a donut chart.
/// </summary>
public partial class StorageSlice : ObservableObject, IDonutChartItem
{
    public string DisplayName { get; set; } = string.Empty;
    public string SizeDisplay { get; set; } = string.Empty; // Format: "2.3 GB"
    public long Bytes { get; set; }
    public decimal PercentageValue { get; set; }

    /// <summary>
    /// Observable so a colour change reaches a chart already bound to the slice.
    /// </summary>
    [ObservableProperty] public partial string ColorHex { get; set; } = string.Empty; // Format: "#0EA5E9"
    public bool IsFreePortion { get; set; } // Useful if we want to detect when it is an unallocated pool

    // Interface Implementation
    long IDonutChartItem.AbsoluteValue => Bytes;
    /// <summary>
    /// Arc size and the absolute value both come from Bytes, so each slice's share of the donut
    /// follows its byte count.
    /// </summary>
    long IDonutChartItem.TotalWeight => Bytes;
    string IDonutChartItem.DisplayLabel => DisplayName;
    string IDonutChartItem.ValueDisplay => SizeDisplay;
    bool IDonutChartItem.IsResidual => IsFreePortion;
}

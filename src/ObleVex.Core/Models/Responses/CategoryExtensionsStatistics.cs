/*
 * Extension-level donut chart slice whose label and file-count text come from the extension and
 * count, with a color that raises change notifications when reassigned.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObleVex.Core.Languages;

namespace ObleVex.Core.Models.Responses;

/// <summary>
/// Represents an auxiliary/secondary data view detail mapping item counts and graphical characteristics.
/// </summary>
public partial class CategoryExtensionsStatistics : ObservableObject, IDonutChartItem
{
    public string? Extension { get; set; }
    /// <summary>
    /// A null extension shows as an empty label.
    /// </summary>
    string IDonutChartItem.DisplayLabel => Extension ?? string.Empty;
    public long AbsoluteValue { get; set; }
    public decimal PercentageValue { get; set; }
    public long TotalWeight { get; set; }

    [ObservableProperty]
    public partial string ColorHex { get; set; } = "#0EA5E9";

    /// <summary>
    /// Only a count of exactly 1 uses the singular format; 0 and larger counts use the plural, with
    /// the count formatted by N0 using group separators.
    /// </summary>
    string IDonutChartItem.ValueDisplay => AbsoluteValue == 1
        ? string.Format(Language.UI_FileCountSingular, AbsoluteValue.ToString("N0"))
        : string.Format(Language.UI_FileCountPlural, AbsoluteValue.ToString("N0"));
}

using CommunityToolkit.Mvvm.ComponentModel;
using ObleVex.Core.Languages;

namespace ObleVex.Core.Models.Responses;

/// <summary>
/// Represents a statistical breakdown of content metrics per specific media category.
/// </summary>
public partial class CategoryStatistics : ObservableObject, IDonutChartItem
{
    /// <summary> System-level identifier for file categorization (e.g., "image", "video", "document"). </summary>
    public string? Category { get; set; }

    /// <summary> Localized string representation of the category, resolved from the Language dictionary. </summary>
    public string DisplayName =>
        Category switch
        {
            "Document"      => Language.GlobalStatisticsDocumentsCategoryText,
            "Image"         => Language.GlobalStatisticsImageCategoryText,
            "Multimedia"    => Language.GlobalStatisticsMultimediaCategoryText,
            "Others"        => Language.GlobalStatisticsOthersCategoryText,
            _               => Category ?? string.Empty
        };

    /// <summary>
    /// The label is DisplayName, whose match is exact and case-sensitive on "Document", "Image",
    /// "Multimedia" and "Others". Any other value, including lower case such as "image", is shown
    /// unchanged, and null gives empty. ColorHex may be null here; SegmentedBarDrawable then uses
    /// its fallback colour.
    /// </summary>
    string IDonutChartItem.DisplayLabel => DisplayName;

    /// <summary> Absolute count of individual content objects stored under this category stream. </summary>
    public long AbsoluteValue { get; set; }

    /// <summary> The percentage ratio representing how much of the total dataset share this category holds (0–100). </summary>
    public decimal PercentageValue { get; set; }

    /// <summary> Aggregated physical storage volume (Weight) in bytes consumed by this category. </summary>
    public long TotalWeight { get; set; }

    /// <summary> Designated rendering color metric for graphical or visual data representations. </summary>
    [ObservableProperty]
    public partial string? ColorHex { get; set; } = "#0EA5E9";

    /// <summary>
    /// Same rule as the extensions item: singular only for exactly 1, counts formatted with N0.
    /// </summary>
    string IDonutChartItem.ValueDisplay => AbsoluteValue == 1
        ? string.Format(Language.UI_FileCountSingular, AbsoluteValue.ToString("N0"))
        : string.Format(Language.UI_FileCountPlural, AbsoluteValue.ToString("N0"));
}

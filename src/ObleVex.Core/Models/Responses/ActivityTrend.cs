namespace ObleVex.Core.Models.Responses;

/// <summary>
/// Represents a unified data point for activity and content volume trends.
/// Supports different time scales (Year, Quarter, Month, Week, Day, Hour).
/// </summary>
public class ActivityTrend
{
    /// <summary> The year component of the period. </summary>
    public int Year { get; set; }

    /// <summary> The quarter component (1-4) of the period, used when scale is Quarter. </summary>
    public int Quarter { get; set; }

    /// <summary> The month component (1-12) of the period. </summary>
    public int Month { get; set; }

    /// <summary> The week component (1-53) of the period. </summary>
    public int Week { get; set; }

    /// <summary> The day component (1-31) of the period, used when scale is Day. </summary>
    public int Day { get; set; }

    /// <summary> The hour component (0-23) of the period, used when scale is Hour. </summary>
    public int Hour { get; set; }

    /// <summary> The magnitude of value within the corresponding interval range. </summary>
    public long ActivityCounter { get; set; }

    /// <summary>
    /// The cumulative size (Weight) in bytes of the vault contents.
    /// Nullable to enforce strict parsing awareness in ViewModels, preventing erroneous 0-bytes barcharts
    /// if the backend results lack this property.
    /// </summary>
    public long? TotalWeight { get; set; }

    /// <summary> Identifier for log events (e.g., "Upload", "Download", "Delete"). </summary>
    public string ActivityType { get; set; } = string.Empty;

    /// <summary> Category of the content (e.g., "Image", "Video", "Audio"). </summary>
    public string Category { get; set; } = string.Empty;

    // --- Computed User Interface Properties ---

    /// <summary> User-friendly formatting of the metric weight (converted to Mb/GB scales). </summary>
    public string FormattedTotalWeight
    {
        get
        {
            // Null and zero both return "0 Byte" in the singular, before any division.
            if (TotalWeight is null || TotalWeight == 0) return "0 Byte";

            // Indexed by the number of 1024 divisions performed.
            string[] sizes = ["Bytes", "KB", "MB", "GB", "TB"];
            var order = 0;
            // decimal keeps the fraction through repeated division by 1024.
            decimal size = TotalWeight.Value;
            // Each pass moves one unit up: 1536 bytes becomes 1.5 after one pass, giving "1.50
            // KB".
            while (size / 1024 >= 1)
            {
                size /= 1024;
                order++;
            }
            // The n2 format uses the current culture's group and decimal separators.
            return $"{size:n2} {sizes[order]}";
        }
    }
}

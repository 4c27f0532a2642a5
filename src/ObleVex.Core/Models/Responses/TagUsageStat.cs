namespace ObleVex.Core.Models.Responses;

/// <summary>
/// Represents a statistical frequency report mapping the volume of usage for a specific tag over an established reporting window.
/// </summary>
public class TagUsageStat
{
    /// <summary> The human-readable semantic label of the tracked tag. </summary>
    public string TagWord { get; set; } = string.Empty;

    /// <summary> The metric cycle scope definition applied during calculation (e.g., "Daily", "Weekly", "Monthly"). </summary>
    public string PeriodType { get; set; } = string.Empty;

    /// <summary> The absolute frequency or count of documents matching this tag within the specified window. </summary>
    public long UsageCount { get; set; }

    /// <summary> The calculated start boundary of the processing time window frame. </summary>
    public DateTime PeriodFrom { get; set; }

    /// <summary> The terminating boundary limits corresponding to the processing time window frame configuration. </summary>
    public DateTime PeriodTo { get; set; }
}

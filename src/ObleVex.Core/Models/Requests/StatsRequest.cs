namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Represents the payload required to retrieve time-interval based volume and space metrics.
/// Supports parameterized SQL grouping scales (Year, Quarter, Month, Week, Day, Hour).
/// </summary>
public class StatsRequest : AuthenticatedRequest
{
    /// <summary> The target interval group mode: "Year", "Quarter", "Month", "Week", "Day", or "Hour". </summary>
    public string? PeriodType { get; set; }

    /// <summary>
    /// Optional target absolute master value boundary (e.g., 2026 for Year, or October for Month).
    /// Useful when fetching long horizontal analytical timelines.
    /// </summary>
    public int? PeriodValue { get; set; }

    /// <summary> Target calendar year (e.g., 2026). </summary>
    public int? Year { get; set; }

    /// <summary> Target fiscal or calendar quarter (1-4). </summary>
    public int? Quarter { get; set; }

    /// <summary> Target calendar month (1-12). </summary>
    public int? Month { get; set; }

    /// <summary> Target ISO calendar week (1-53). </summary>
    public int? Week { get; set; }

    /// <summary> Target calendar day (1-31). </summary>
    public int? Day { get; set; }

    /// <summary> Target clock hour segment (0-23) inside the respective day boundaries. </summary>
    public int? Hour { get; set; }
}

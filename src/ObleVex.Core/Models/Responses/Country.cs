namespace ObleVex.Core.Models.Responses;

/// <summary>
/// Represents global geographic definition and configurations bound to a national entity.
/// </summary>
public class Country
{
    /// <summary> Master database primary key. </summary>
    public int IdCountry { get; set; }

    /// <summary> Parent continental boundary grouping. </summary>
    public string? Continent { get; set; }

    /// <summary> Canonical English name of the country. </summary>
    public string? CountryName { get; set; }

    /// <summary> Localized display string adapted displayed within UI pickers. </summary>
    public string? DisplayName { get; set; }

    /// <summary> E.164 telephonic region code (e.g., "+52"). </summary>
    public string? InternationalCode { get; set; }

    /// <summary> Comma-separated string array collection of valid domestic mobile identifiers. </summary>
    public string? MobilePrefixes { get; set; }

    /// <summary> Primary ISO language culture code (e.g., "es-MX", "en-US"). </summary>
    public string? CultureCode { get; set; }

    /// <summary> Descriptive name associated with the assigned localization code. </summary>
    public string? CultureName { get; set; }

    /// <summary> URL path path pointing to the country's flag imagery metadata. </summary>
    public string? FlagLink { get; set; }

    /// <summary> Toggle indicating if the region is presently available for user registration or logins. </summary>
    public bool IsEnabled { get; set; }

    /// <summary> Aggregate tally count of distinct cultural formatting rules attached to this region. </summary>
    public int OfficialCulturesCount { get; set; }
}

namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Represents a geographical discovery request framed to isolate localization matrix catalogs.
/// </summary>
public class CountriesRequest : AuthenticatedRequest
{
    /// <summary> The specific target relational id value reference code. </summary>
    public int? IdCountry { get; set; }
    /// <summary> The E.164 telephony code pattern mapping prefix operators. </summary>
    public string? InternationalCode { get; set; }
    /// <summary> Query target text string input representing regional text entries. </summary>
    public string? CountryName { get; set; }
    /// <summary> The ISO language culture format descriptor sequence scope code. </summary>
    public string? CultureCode { get; set; }
}

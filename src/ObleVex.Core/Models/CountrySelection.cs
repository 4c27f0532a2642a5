using ObleVex.Core.Models.Responses;

namespace ObleVex.Core.Models;

/// <summary>
/// A country chosen in a selector, optionally overlaid with a second chosen language held in the
/// Selected_Language_* fields.
/// </summary>
public class CountrySelection
{
    public int Id { get; set; }

    public string CountryName { get; set; } = string.Empty;

    public string InternationalCode { get; set; } = string.Empty;

    public string MobilePrefixes { get; set; } = string.Empty;

    public string CultureCode { get; set; } = string.Empty;

    public string CultureName { get; set; } = string.Empty;

    public string FlagLink { get; set; } = string.Empty;

    public string PrefixCode { get; set; } = string.Empty;

    public int OfficialCulturesCount { get; set; }

    public string Selected_Language_FlagLink { get; set; }

    public string Selected_Language_CultureCode { get; set; }

    public string Selected_Language_CultureName { get; set; }

    /// <summary>
    /// Null, zero or negative means no language overlay; only a positive value makes IsSplitFlag
    /// true.
    /// </summary>
    public int? Selected_Language_Id { get; set; }

    /// <summary>
    /// Retourne True si c'est un drapeau simple (Entier)
    /// Retourne False si c'est un drapeau fusionné (Divisé en deux)
    /// </summary>
    public bool IsSingleFlag => !IsSplitFlag;

    /// <summary>
    /// Retourne True si c'est un drapeau fusionné ou divisé en deux (Langue sélectionnée)
    /// Retourne False si c'est un drapeau simple (Contient toutes les informations)
    /// </summary>
    public bool IsSplitFlag => Selected_Language_Id != null && Selected_Language_Id > 0;

    /// <summary>
    /// Retourne le nom de la langue sélectionnée si celle-ci est renseignée
    /// Retourne le nom de la langue administrative du drapeau dans le cas contraire
    /// </summary>
    public string DisplayLanguageName => 
                                    string.IsNullOrWhiteSpace(Selected_Language_CultureName) ?
                                    CultureName : Selected_Language_CultureName;

    /// <summary>
    /// Retourne le libellé formaté de la sélection, ou le préfixe si aucun pays n'est sélectionné
    /// </summary>
    public string? FullDisplayInfo => Id > 0 ? $" {CountryName} {InternationalCode} {(string.IsNullOrWhiteSpace(Selected_Language_CultureName) ? CultureName : Selected_Language_CultureName)}" : PrefixCode;

    /// <summary>
    /// Each nullable string falls back to empty, and DisplayName wins over CountryName.
    /// Selected_Language_* fields stay null. PrefixCode uses the raw values, so DisplayName null,
    /// code "+33", culture "French" gives " +33 French".
    /// </summary>
    public static CountrySelection FromCountry(Country country) => new()
    {
        Id = country.IdCountry,
        CountryName = country.DisplayName ?? country.CountryName ?? string.Empty,
        InternationalCode = country.InternationalCode ?? string.Empty,
        MobilePrefixes = country.MobilePrefixes ?? string.Empty,
        CultureCode = country.CultureCode ?? string.Empty,
        CultureName = country.CultureName ?? string.Empty,
        FlagLink = country.FlagLink ?? string.Empty,
        OfficialCulturesCount = country.OfficialCulturesCount,
        PrefixCode = $"{country.DisplayName} {country.InternationalCode} {country.CultureName}"
    };
}

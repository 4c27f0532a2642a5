using System.Text.Json.Serialization;

namespace ObleVex.Core.Models.Responses;

/// <summary>
/// Represents the core client profile model encapsulated locally for seamless integrations,
/// pagination stream indexing, and tracking local device authorization context.
/// Inherits footprint properties directly mapped from the server response list.
/// </summary>
public class User
{
    /// <summary> The unique internal name generated for the client profile (UUID hexadecimal string). </summary>
    [JsonPropertyName("UNIQUEID")] public string UniqueId { get; set; } = string.Empty;

    /// <summary> The login credential username or email mapped for user authentication. </summary>
    [JsonPropertyName("USERNAME")] public string Username { get; set; } = string.Empty;

    /// <summary> The stored client password credential string. Used upon authentication checks. </summary>
    [JsonPropertyName("PASSWORD")] public string Password { get; set; } = string.Empty;

    /// <summary> The formal registration time marker set during initial device account activation. </summary>
    [JsonPropertyName("CREATION")] public DateTime Creation { get; set; }

    /// <summary> Overall operational authorization footprint scale mapping current permission tiers. </summary>
    [JsonPropertyName("LEVEL")] public byte? Level { get; set; } = 0;

    /// <summary>
    /// Evidentiary state trigger verifying if the client instance context loaded is the main active client runtime session.
    /// </summary>
    [JsonPropertyName("IS_ACTIVE")] public bool IsActive { get; set; }

    /// <summary> The regional Culture Code identifier (e.g., "es-MX", "en-US") used for culture-specific telecom validation. </summary>
    [JsonPropertyName("CULTURE_CODE")] public string CultureCode { get; set; } = string.Empty;

    /// <summary> The application user language preference string (e.g., "Español", "English"). </summary>
    [JsonPropertyName("LANGUAGE")] public string Language { get; set; } = string.Empty;

    /// <summary> The physical cellular reachability serial identification string (phone number, without country code). </summary>
    [JsonPropertyName("PHONE")] public string Phone { get; set; } = string.Empty;

    /// <summary> The dialing country prefix telecommunication parameter string block (e.g., "+52"). </summary>
    [JsonPropertyName("INTERNATIONAL_CODE")] public string InternationalCode { get; set; } = string.Empty;

    /// <summary> The remote URI source identifier routing data to fetch geographic flag avatars for the UI layer. </summary>
    [JsonPropertyName("FLAG_LINK")] public string FlagLink { get; set; } = string.Empty;

    /// <summary> The registered internal promotional campaign validation coupon tracking identifier string. </summary>
    [JsonPropertyName("COUPON")] public string CouponCode { get; set; } = string.Empty;

    /// <summary> Relational reference mapping pointing back to the unique primary index key of the registered country context. </summary>
    [JsonPropertyName("ID_COUNTRY")] public int IdCountry { get; set; }

    /// <summary> Reference endpoint retrieving the national localized idiomatic ICO flag icon asset link. </summary>
    [JsonPropertyName("LANGUAGE_FLAG_LINK")] public string? LanguageFlagLink { get; set; }

    /// <summary> The secondary layer numerical backup hash token used inside account track recovery protocols. </summary>
    [JsonPropertyName("RECOVERY_CODE")] public string? RecoveryCode { get; set; }
}

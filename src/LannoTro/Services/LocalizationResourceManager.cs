using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Resources;
using ObleVex.Core.Languages;

namespace LannoTro.Services;

/// <summary>
/// Manages localized strings for the UI at runtime, with binding support via INotifyPropertyChanged.
/// Holds no external state: culture is stored in <see cref="Language.Culture"/>.
/// </summary>
public class LocalizationResourceManager : INotifyPropertyChanged
{
    /// <summary>
    /// Captured when the type is first initialized, so passing null can restore these cultures
    /// after a real language was applied.
    /// </summary>
    private static readonly CultureInfo SystemDefaultCulture   = CultureInfo.CurrentCulture;
    private static readonly CultureInfo SystemDefaultUICulture = CultureInfo.CurrentUICulture;

    public static LocalizationResourceManager Instance { get; } = new();

    private LocalizationResourceManager() { }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>Indexer used in XAML/C# bindings: fetches the localized string by resource key.</summary>
    public string this[string resourceKey] =>
        Language.ResourceManager.GetString(
            resourceKey,
            Language.Culture ?? CultureInfo.CurrentUICulture) ?? $"#{resourceKey}#";

    /// <summary>Active culture, for use outside the indexer (e.g. date formatting).</summary>
    public CultureInfo CurrentCulture => Language.Culture;

    /// <summary>
    /// Sets the active culture, notifies bindings, and synchronizes CultureInfo.CurrentCulture
    /// when applying a real language (null = "System Default" mode: keep whatever .NET detected).
    /// </summary>
    public void SetCulture(CultureInfo? culture)
    {
        // A repeated value, including null to null, raises no notification.
        if (Equals(Language.Culture, culture))
            return;

        Language.Culture = culture;

        var newCulture   = culture   ?? SystemDefaultCulture;
        var newUICulture = culture   ?? SystemDefaultUICulture;
        CultureInfo.CurrentCulture        = newCulture;
        CultureInfo.CurrentUICulture      = newUICulture;
        // Also update the thread cultures, where .NET checks first to determine the culture for new threads
        CultureInfo.DefaultThreadCurrentCulture   = culture == null ? null : newCulture;
        CultureInfo.DefaultThreadCurrentUICulture = culture == null ? null : newUICulture;

        // An empty property name tells bindings that everything changed, so every indexer binding
        // refreshes.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
    }

    /// <summary>
    /// Returns the neutral cultures that have a localized resource set, sorted by native name.
    /// </summary>
    public IReadOnlyList<CultureInfo> GetAvailableCultures()
    {
        var result = new List<CultureInfo>();

        foreach (var c in CultureInfo.GetCultures(CultureTypes.NeutralCultures))
        {
            // The invariant culture maps to the default resources, so it would always match.
            if (c.Equals(CultureInfo.InvariantCulture))
                continue;

            try
            {
                // With tryParents false, a culture counts only if it has its own resource set, not
                // one inherited through fallback.
                if (Language.ResourceManager.GetResourceSet(c, true, false) != null)
                    result.Add(c);
            }
            catch (CultureNotFoundException) { /* no .NET-supported culture */ }
            catch (MissingManifestResourceException) { /* no satellite assembly */ }
            catch (MissingSatelliteAssemblyException) { /* satellite resources missing */ }
        }

        // The ordering uses the current culture, so it can differ after SetCulture.
        return result.OrderBy(c => c.NativeName, StringComparer.CurrentCultureIgnoreCase).ToList();
    }
}

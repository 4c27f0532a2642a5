/*
 * Pairs a culture with a display name; ToString returns that name, so anything formatting the
 * option as text shows it.
 */
using System.Globalization;

namespace LannoTro.ViewModels;

public class LanguageOption
{
    public LanguageOption(CultureInfo culture, string displayName)
    {
        Culture     = culture;
        DisplayName = displayName;
    }

    public CultureInfo Culture   { get; }
    public string      DisplayName { get; }

    public override string ToString() => DisplayName;
}

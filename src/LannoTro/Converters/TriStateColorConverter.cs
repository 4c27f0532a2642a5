using System.Globalization;

namespace LannoTro.Converters;

/// <summary>
/// Three-state validation colour: null (not judged yet) gives the neutral border colour,
/// true gives Success and false gives Danger, in the current theme.
/// </summary>
public class TriStateColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The theme is read on each conversion, not tracked.
        bool isDark = Application.Current?.RequestedTheme == AppTheme.Dark;
        // Any non-bool value, not only null, gets the neutral colour; true and false are matched
        // by value.
        string resourceKey = value switch
        {
            true => isDark ? "SuccessDark" : "SuccessLight",
            false => isDark ? "DangerDark" : "DangerLight",
            _ => isDark ? "BorderStrongDark" : "BorderStrongLight"
        };
        return Application.Current!.Resources[resourceKey];
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

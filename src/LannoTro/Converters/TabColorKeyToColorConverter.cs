using System.Globalization;

namespace LannoTro.Converters;

/// <summary>
/// Bottom-tab colour key ("StatisticsIcon", "Accent", ...) to the brand colour of the current
/// theme (key + "Light"/"Dark"); an optional ConverterParameter sets its alpha (e.g. "0.18").
/// </summary>
public class TabColorKeyToColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not string colorKey || string.IsNullOrEmpty(colorKey))
            return Colors.Transparent;

        bool isDark = Application.Current?.RequestedTheme == AppTheme.Dark;
        // A missing Light or Dark resource for the key, or one that is not a Color, throws here.
        var color = (Color)Application.Current!.Resources[colorKey + (isDark ? "Dark" : "Light")];

        // Invariant parsing reads "0.18" the same in every locale; an unreadable parameter keeps
        // the resource's own alpha.
        if (float.TryParse(parameter?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out float alpha))
            return color.WithAlpha(alpha);

        return color;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

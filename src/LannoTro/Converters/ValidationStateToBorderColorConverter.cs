/*
 * Maps a validity flag to a themed border color: only a boxed true gives the strong border, while
 * false, null or any non-bool gives Danger, each in the Dark or Light variant by requested theme.
 */
using System.Globalization;

namespace LannoTro.Converters;

public class ValidationStateToBorderColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        bool isValid = value is bool b && b;
        bool isDark = Application.Current?.RequestedTheme == AppTheme.Dark;
        string resourceKey = isValid
            ? (isDark ? "BorderStrongDark" : "BorderStrongLight")
            : (isDark ? "DangerDark" : "DangerLight");
        return Application.Current!.Resources[resourceKey];
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

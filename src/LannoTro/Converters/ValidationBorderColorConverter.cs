/*
 * Maps a validation message to a themed border color: any non-blank string picks the Danger
 * resource, while null, empty, whitespace or non-string values pick the strong border, in the Dark
 * or Light variant by requested theme.
 */
using System.Globalization;

namespace LannoTro.Converters;

public class ValidationBorderColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        bool isError = !string.IsNullOrWhiteSpace(value as string);
        bool isDark = Application.Current?.RequestedTheme == AppTheme.Dark;
        string resourceKey = isError
            ? (isDark ? "DangerDark" : "DangerLight")
            : (isDark ? "BorderStrongDark" : "BorderStrongLight");
        return Application.Current!.Resources[resourceKey];
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

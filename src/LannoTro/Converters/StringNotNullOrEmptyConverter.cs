/*
 * Gives true only for a string with at least one character. A whitespace-only string counts as
 * filled, and a non-string value such as a number gives false. It converts one way only.
 */
using System.Globalization;

namespace LannoTro.Converters;

public class StringNotNullOrEmptyConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => !string.IsNullOrEmpty(value as string);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

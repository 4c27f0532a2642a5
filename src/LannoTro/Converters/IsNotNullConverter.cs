/*
 * Turns any bound value into true when it is non-null, so an empty string or a zero still counts
 * as present. It converts one way only.
 */
using System.Globalization;

namespace LannoTro.Converters;

public class IsNotNullConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is not null;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

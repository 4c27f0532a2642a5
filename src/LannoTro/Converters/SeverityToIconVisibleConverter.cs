using System.Globalization;

namespace LannoTro.Converters;

/// <summary>
/// Shows an alert's severity icon only for the severity given as ConverterParameter.
/// </summary>
public class SeverityToIconVisibleConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A null value or a non-integer parameter hides the icon.
        if (value is null || !int.TryParse(parameter?.ToString(), out int severity))
            return false;

        // Enum or numeric severities compare by their integer value.
        return System.Convert.ToInt32(value, CultureInfo.InvariantCulture) == severity;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

using System.Globalization;

namespace LannoTro.Converters;

/// <summary>
/// Reads "true"/"false" (any case) as a bool; anything else is false.
/// </summary>
public class StringToBoolConverter : IValueConverter
{
    /// <summary>
    /// Null and non-string input give false.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => bool.TryParse(value as string, out bool result) && result;

    /// <summary>
    /// A non-bool value becomes "False"; the output reads back through Convert.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => (value is bool b && b).ToString();
}

using System.Globalization;

namespace LannoTro.Converters;

/// <summary>
/// Full opacity while enabled (true), dimmed while disabled (false).
/// </summary>
public class BoolToDisabledOpacityConverter : IValueConverter
{
    private const double DisabledOpacity = 0.5;

    /// <summary>
    /// Anything but true, including null or a non-bool value, counts as disabled and gets 0.5.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is bool b && b ? 1.0 : DisabledOpacity;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

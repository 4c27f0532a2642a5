using System.Globalization;

namespace LannoTro.Converters;

/// <summary>
/// Colour of the free-space figure: Success while space is ample, Warning when it runs low,
/// Danger when almost none is left (percent of free space, 0-100).
/// </summary>
public class FreePercentageToColorConverter : IValueConverter
{
    private const decimal WarningBelowPerc = 25m;
    private const decimal DangerBelowPerc = 10m;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Null reads as 0% and so shows Danger; a value Convert.ToDecimal cannot read throws.
        decimal freePerc = value is null ? 0m : System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
        bool isDark = Application.Current?.RequestedTheme == AppTheme.Dark;
        // Both bounds are exclusive: 9.99 is Danger, 10 to 24.99 is Warning, 25 and above is
        // Success.
        string resourceKey = freePerc < DangerBelowPerc
            ? (isDark ? "DangerDark" : "DangerLight")
            : freePerc < WarningBelowPerc
                ? (isDark ? "WarningDark" : "WarningLight")
                : (isDark ? "SuccessDark" : "SuccessLight");
        return Application.Current!.Resources[resourceKey];
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

using System.Globalization;

namespace LannoTro.Converters;

/// <summary>
/// Image bytes (e.g. a result's tiny thumbnail) to an ImageSource; no bytes, no image.
/// </summary>
public class ByteArrayToImageSourceConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Null, empty or non-array input yields no image.
        if (value is not byte[] { Length: > 0 } bytes)
            return null!;

        // Each call of the factory opens a new stream on the same bytes.
        return ImageSource.FromStream(() => new MemoryStream(bytes));
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

using System.Globalization;
using LannoTro.Services;

namespace LannoTro.Converters;

/// <summary>
/// Upload step name ("Pending", "Hashing", "Uploading", "Error", ...) to its localised text
/// (resource UI_UploadStep{Step}Text).
/// </summary>
public class UploadStepToDisplayTextConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not string step || string.IsNullOrEmpty(step))
            return string.Empty;

        // The step name goes into the key verbatim: "Hashing" looks up UI_UploadStepHashingText,
        // so each new step needs a matching resource.
        return LocalizationResourceManager.Instance[$"UI_UploadStep{step}Text"];
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

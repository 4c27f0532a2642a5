using System.Globalization;
using ObleVex.Core.Models;
using LannoTro.Controls;

namespace LannoTro.Converters;

/// <summary>
/// Font glyph of a search result's file type (document, image, multimedia, other).
/// </summary>
public class ResultToIconGlyphConverter : IValueConverter
{
    /// <summary>
    /// Anything other than a SearchResultItem, including null, gets an empty string as glyph.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is SearchResultItem item ? FileTypeGlyphs.Get(item.Category) : string.Empty;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}

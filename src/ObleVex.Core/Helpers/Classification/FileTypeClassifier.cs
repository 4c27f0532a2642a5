using ObleVex.Core.Enumerations;

namespace ObleVex.Core.Helpers.Classification;

/// <summary>
/// Classifies a file into its broad <see cref="FileTypeGroup"/> from its extension.
/// </summary>
public static class FileTypeClassifier
{
    /// <summary>
    /// The comparer ignores case, so "JPG" and "jpg" both match.
    /// </summary>
    private static readonly HashSet<string> ImageExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        "jpg", "jpeg", "png", "gif", "bmp", "webp", "tif", "tiff", "heic", "heif", "svg", "ico", "avif",
        "raw", "cr2", "nef", "arw", "dng"
    };

    private static readonly HashSet<string> MultimediaExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        "mp3", "wav", "flac", "aac", "ogg", "oga", "opus", "m4a", "wma", "aiff",
        "mp4", "m4v", "mkv", "avi", "mov", "wmv", "webm", "3gp", "mpg", "mpeg", "flv"
    };

    private static readonly HashSet<string> DocumentExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        "pdf", "doc", "docx", "xls", "xlsx", "ppt", "pptx", "odt", "ods", "odp", "rtf",
        "txt", "csv", "log", "md", "json", "xml", "html", "htm", "epub"
    };

    /// <summary>
    /// Returns the group of a file extension, with or without its leading dot.
    /// </summary>
    /// <param name="extension">The file extension (e.g. ".jpg" or "pdf").</param>
    /// <returns>The matching group, or <see cref="FileTypeGroup.Others"/> when the extension is not known.</returns>
    public static FileTypeGroup Classify(string extension)
    {
        // Null becomes empty and falls to Others. Whitespace and every leading dot are removed, so
        // ".jpg" and "jpg" match, but a full name such as "photo.jpg" does not.
        var ext = (extension ?? string.Empty).Trim().TrimStart('.');

        // The first set containing the extension wins.
        if (ImageExtensions.Contains(ext)) return FileTypeGroup.Image;
        if (MultimediaExtensions.Contains(ext)) return FileTypeGroup.Multimedia;
        if (DocumentExtensions.Contains(ext)) return FileTypeGroup.Document;

        return FileTypeGroup.Others;
    }
}

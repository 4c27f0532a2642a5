namespace ObleVex.Core.Helpers;

/// <summary>
/// Formats byte counts for display with binary units (B, KB, MB, GB, TB).
/// </summary>
public static class ByteSizeFormatter
{
    private static readonly string[] Sizes = ["B", "KB", "MB", "GB", "TB"];

    /// <summary>
    /// Formats a byte count with the largest unit that keeps the value at or above one.
    /// </summary>
    /// <param name="bytes">The size in bytes.</param>
    /// <returns>The size as text, e.g. "1.5 MB".</returns>
    public static string Format(long bytes)
    {
        double len = bytes;
        int order = 0;
        // Divides by 1024 until below 1024 or at TB, so 1536 gives "1.5 KB" and sizes beyond TB
        // stay in TB. Abs lets negative counts scale too.
        while (Math.Abs(len) >= 1024 && order < Sizes.Length - 1) { order++; len /= 1024; }
        // "0.##" drops trailing zeros and uses the current culture's decimal separator.
        return $"{len:0.##} {Sizes[order]}";
    }
}

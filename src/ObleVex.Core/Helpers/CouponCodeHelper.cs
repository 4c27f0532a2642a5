namespace ObleVex.Core.Helpers;

/// <summary>
/// Normalises and checks promotional coupon codes, typed or scanned.
/// A coupon code is made of letters and digits only, at most 16 characters.
/// </summary>
public static class CouponCodeHelper
{
    /// <summary> Longest code the entry field accepts. </summary>
    private const int MaxLength = 16;

    /// <summary>
    /// Brings a typed or scanned code to its canonical form: separators and spaces dropped, upper case.
    /// </summary>
    /// <param name="code">The raw code.</param>
    /// <returns>The canonical code.</returns>
    public static string Normalize(string code)
    {
        if (string.IsNullOrWhiteSpace(code)) return string.Empty;

        // Whitespace, hyphens and underscores are removed anywhere in the code. Other symbols are
        // kept so IsValid can reject them. Example: " ab-12_cd " gives "AB12CD".
        var kept = code.Trim().Where(c => !char.IsWhiteSpace(c) && c != '-' && c != '_').ToArray();
        // Invariant upper case keeps the result independent of the device culture.
        return new string(kept).ToUpperInvariant();
    }

    /// <summary>
    /// Tells whether a code has a valid format: 1 to 16 ASCII letters or digits.
    /// </summary>
    /// <param name="code">The code to check.</param>
    /// <returns>True when the format is valid.</returns>
    public static bool IsValid(string code)
    {
        // No normalising here: a dash fails, lower case passes. Only ASCII counts, so accented
        // letters fail; null or empty is false.
        return !string.IsNullOrEmpty(code)
            && code.Length <= MaxLength
            && code.All(char.IsAsciiLetterOrDigit);
    }
}

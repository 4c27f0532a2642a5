namespace LannoTro.Models;

/// <summary>
/// One row of the About overlay: the localisation key of its label and its value.
/// </summary>
public sealed record AboutInfoItem(string LabelKey, string Value);

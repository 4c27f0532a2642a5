namespace ObleVex.Core.Models;

/// <summary>
/// Transfer settings shipped with the app: the server address and the default upload mode.
/// </summary>
public class UploadSettings
{
    /// <summary> Base address of the vault server API. </summary>
    public string BaseAddress { get; set; } = string.Empty;

    /// <summary> Whether several files are sent at the same time by default. </summary>
    public bool SimultaneousFilesTransfer { get; set; }
}

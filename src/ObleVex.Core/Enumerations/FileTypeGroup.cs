namespace ObleVex.Core.Enumerations;

/// <summary>
/// Broad family of a vault file, as classified from its extension or named by the server category.
/// </summary>
public enum FileTypeGroup
{
    /// <summary> Category not recognised (server category unknown). </summary>
    Undetermined,

    /// <summary> Text, office and PDF documents. </summary>
    Document,

    /// <summary> Pictures and camera raw files. </summary>
    Image,

    /// <summary> Audio and video files. </summary>
    Multimedia,

    /// <summary> Any other file (archives, executables, ...). </summary>
    Others
}

namespace LannoTro.Models;

/// <summary>
/// What the tags overlay edits for a stored file: its automatic tags, the user's tags, and the
/// call that saves the edited user tags (true when saved).
/// </summary>
public class TagsEditorContent
{
    public string FileName { get; set; } = string.Empty;

    public string UuidContent { get; set; } = string.Empty;

    public List<string> AutomaticTags { get; set; } = new();

    public List<string> UserTags { get; set; } = new();

    /// <summary>
    /// Receives the whole edited list of user tags. Automatic tags are never passed to it.
    /// </summary>
    public Func<List<string>, Task<bool>> SaveAsync { get; set; }
}

using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ObleVex.Core.Models;
using LannoTro.Services;

namespace LannoTro.Models;

/// <summary>
/// One bubble of the chat-style Search and Upload screens. Its <see cref="Kind"/> picks the
/// template (see ChatMessageTemplateSelector); the observable members change while the bubble
/// is shown (search spinner, progress, pause/cancel state, tag pills).
/// </summary>
public partial class ChatMessage : ObservableObject
{
    /// <summary>
    /// Not observable: set it before the bubble is shown, because a later change raises no
    /// notification and picks no new template.
    /// </summary>
    public ChatMessageKind Kind { get; set; }

    [ObservableProperty]
    public partial string Text { get; set; } = string.Empty;

    /// <summary>Localisation key of <see cref="Text"/>, so the text follows a language change.</summary>
    public string? ResourceKey { get; set; }

    /// <summary>Format arguments of the localised text, if any.</summary>
    public object[]? ResourceArgs { get; set; }

    /// <summary>Number of files a FilesReadyLink message summarises.</summary>
    public int SummaryCount { get; set; }

    [ObservableProperty]
    public partial SearchResultItem? Result { get; set; }

    /// <summary>Tags of the search behind a ResultsSummaryLink message.</summary>
    public string? SearchTags { get; set; }

    /// <summary>Filters of the search behind a ResultsSummaryLink message.</summary>
    public SearchFilters? Filters { get; set; }

    /// <summary>Tag or filter pills of a TagPills / SearchFilterPills message.</summary>
    public ObservableCollection<string> Tags { get; } = new();

    [ObservableProperty]
    public partial bool IsSearching { get; set; }

    /// <summary>
    /// These are the counts shown with the bar. ProgressPercent is set on its own and is not worked
    /// out from them.
    /// </summary>
    [ObservableProperty]
    public partial int ProgressCurrent { get; set; }

    [ObservableProperty]
    public partial int ProgressTotal { get; set; }

    /// <summary>Progress from 0 to 1.</summary>
    [ObservableProperty]
    public partial double ProgressPercent { get; set; }

    /// <summary>A progress message can be stopped until its work ends.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsRunning))]
    public partial bool IsCancelable { get; set; } = true;

    /// <summary>
    /// Pausing clears IsRunning while IsCancelable stays true, so the work can still be stopped.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsRunning))]
    public partial bool IsPaused { get; set; }

    /// <summary>The work behind a progress message is going on: not ended and not paused.</summary>
    public bool IsRunning => IsCancelable && !IsPaused;

    /// <summary>The action of an UploadAction message can be taken.</summary>
    [ObservableProperty]
    public partial bool IsActionEnabled { get; set; } = true;

    /// <summary>
    /// Re-reads <see cref="Text"/> from <see cref="ResourceKey"/> in the current language.
    /// Messages without a key (the user's own words) keep their text.
    /// </summary>
    public void RefreshLocalizedText()
    {
        // An empty key marks the user's own words, which keep their text.
        if (string.IsNullOrEmpty(ResourceKey))
            return;

        var text = LocalizationResourceManager.Instance[ResourceKey];
        // The text is formatted only when there are arguments, so a text holding literal braces
        // and no arguments is not parsed as a format. Example: "{0} files" with [3] gives "3
        // files".
        Text = ResourceArgs is { Length: > 0 } ? string.Format(text, ResourceArgs) : text;
    }
}

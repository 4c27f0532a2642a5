/*
 * Picks the DataTemplate for each chat list item from its ChatMessage Kind. There is one settable
 * template property per kind, so a single items source can render mixed message types, each with
 * its own layout.
 */
using LannoTro.Models;

namespace LannoTro.Controls;

/// <summary>
/// DataTemplateSelector that returns the appropriate DataTemplate
/// for each ChatMessageKind.
///
/// ListeningIndicator falls back to <see cref="AssistantTextTemplate"/>
/// when no dedicated template is set; unknown kinds use it as well.
/// </summary>
public class ChatMessageTemplateSelector : DataTemplateSelector
{
    /// <summary>
    /// These properties are normally assigned in XAML; a kind whose property is left unset resolves
    /// to a null template.
    /// </summary>
    public DataTemplate? UserTextTemplate { get; set; }
    public DataTemplate? AssistantTextTemplate { get; set; }
    public DataTemplate? ResultCardTemplate { get; set; }
    public DataTemplate? ResultsSummaryLinkTemplate { get; set; }
    public DataTemplate? FileAnalysisProgressTemplate { get; set; }
    public DataTemplate? FilesReadyLinkTemplate { get; set; }
    public DataTemplate? TagPillsTemplate { get; set; }
    public DataTemplate? UploadActionTemplate { get; set; }
    public DataTemplate? UploadProgressTemplate { get; set; }
    public DataTemplate? SearchFilterPillsTemplate { get; set; }
    public DataTemplate? ListeningIndicatorTemplate { get; set; }

    protected override DataTemplate? OnSelectTemplate(
        object item, BindableObject container)
    {
        // The hard cast throws InvalidCastException for any item that is not a ChatMessage, and a
        // null item throws NullReferenceException on the Kind access.
        var msg = (ChatMessage)item;
        // Each named kind maps to exactly one property, so adding a ChatMessageKind value without
        // a new arm here silently renders it with the assistant text template.
        return msg.Kind switch
        {
            ChatMessageKind.UserText               => UserTextTemplate,
            ChatMessageKind.AssistantText          => AssistantTextTemplate,
            ChatMessageKind.ResultCard             => ResultCardTemplate,
            ChatMessageKind.ResultsSummaryLink     => ResultsSummaryLinkTemplate,
            ChatMessageKind.FileAnalysisProgress   => FileAnalysisProgressTemplate,
            ChatMessageKind.FilesReadyLink         => FilesReadyLinkTemplate,
            ChatMessageKind.TagPills               => TagPillsTemplate,
            ChatMessageKind.UploadAction           => UploadActionTemplate,
            ChatMessageKind.UploadProgress         => UploadProgressTemplate,
            ChatMessageKind.SearchFilterPills      => SearchFilterPillsTemplate,
            ChatMessageKind.ListeningIndicator      => ListeningIndicatorTemplate ?? AssistantTextTemplate,
            _                                      => AssistantTextTemplate
        };
    }
}

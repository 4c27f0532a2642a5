using ObleVex.Core.Enumerations;
using ObleVex.Core.Models;
using ObleVex.Core.Models.Responses;
using LannoTro.Models;

namespace LannoTro.Services;

/// <summary>
/// Async members wait on loading or deleting. The synchronous members only map or build from the
/// data passed in.
/// </summary>
public interface IResultContentService
{
    /// <summary>
    /// BuildMetadataPreview is the non-awaited alternative from known card state.
    /// </summary>
    Task<MediaPreviewContent> LoadPreviewAsync(SearchResultItem item);

    /// <summary>
    /// Builds a metadata preview from a card's known state.
    /// </summary>
    MediaPreviewContent BuildMetadataPreview(SearchResultItem item);

    Task<TagsEditorContent> LoadTagsPreviewAsync(SearchResultItem item);
    /// <summary>
    /// Completes without a result, unlike DeleteContentAsync, which reports success.
    /// </summary>
    Task DownloadAsync(SearchResultItem item);

    /// <summary>
    /// Maps a <see cref="ContentInfo"/> onto a <see cref="SearchResultItem"/>.
    /// </summary>
    SearchResultItem MapToSearchResultItem(ContentInfo info);

    /// <summary>
    /// Resolves a category string to the corresponding <see cref="FileTypeGroup"/>.
    /// </summary>
    FileTypeGroup MapToCategory(string category);

    /// <summary>
    /// Deletes <paramref name="item"/>'s content.
    /// </summary>
    Task<bool> DeleteContentAsync(SearchResultItem item);
}

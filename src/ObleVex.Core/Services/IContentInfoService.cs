/*
 * Async contract for content operations: listing content, fetching previews and media previews,
 * associating a file by checksum, reading and updating tags, and deleting. Lists come back as
 * ServiceListResult, single items as ServiceSingleResult, and actions with no payload as
 * ServiceOperationResult.
 */
using ObleVex.Core.Models.Responses;

namespace ObleVex.Core.Services;

public interface IContentInfoService
{
    Task<ServiceListResult<ContentInfo>> GetContentAsync(Models.Requests.ContentRequest request);
    Task<ServiceSingleResult<PreviewFull>> GetPreviewAsync(Models.Requests.PreviewRequest request);
    Task<ServiceSingleResult<MediaPreviewFull>> GetMediaPreviewAsync(Models.Requests.PreviewRequest request);

    /// <summary>
    /// The only member here that takes raw strings plus an optional CancellationToken; the others
    /// take one request object.
    /// </summary>
    Task<ServiceOperationResult> AssociateFileAsync(
        string keyauth,
        string tags,
        string checksum,
        CancellationToken cancellationToken = default);

    Task<ServiceListResult<ContentTagInfo>> GetContentTagsAsync(Models.Requests.ContentTagsRequest request);
    Task<ServiceOperationResult> UpdateContentTagsAsync(Models.Requests.UpdateContentTagsRequest request);
    Task<ServiceOperationResult> DeleteContentAsync(Models.Requests.DeleteContentRequest request);

}

/*
 * Moves content in both directions: it uploads one UploadFileItem with progress callbacks and
 * cancellation, and downloads from a DownloadRequest.
 */
using ObleVex.Core.Models.Responses;

namespace ObleVex.Core.Services
{
    public interface IContentTransferService
    {
        Task<ServiceOperationResult> UploadFileAsync(
            string keyauth,
            string tags,
            Models.UploadFileItem item,
            Action<long, long> progressCallback,
            CancellationToken cancellationToken = default);

        Task<DownloadContentResult> DownloadContentAsync(
            Models.Requests.DownloadRequest request);
    }
}

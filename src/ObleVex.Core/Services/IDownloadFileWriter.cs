/*
 * Saves a source stream to a named file with progress reporting and cancellation.
 */
namespace ObleVex.Core.Services;

public interface IDownloadFileWriter
{
    Task<bool> SaveAsync(
        string fileName,
        Stream sourceStream,
        long totalBytes,
        Action<long,long> progressCallback,
        CancellationToken cancellationToken);
}

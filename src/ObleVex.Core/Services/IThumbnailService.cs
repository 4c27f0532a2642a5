/*
 * Builds tiny and full thumbnails for a file path.
 */
using ObleVex.Core.Models.Requests;

namespace ObleVex.Core.Services;

public interface IThumbnailService
{
    Task<(Thumbnail tiny, Thumbnail full)> GeneratePreviewsAsync(
     string filePath,
     string uuid = "");
}

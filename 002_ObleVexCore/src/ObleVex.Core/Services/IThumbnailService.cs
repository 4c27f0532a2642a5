using ObleVex.Core.Models.Requests;

namespace ObleVex.Core.Services;

public interface IThumbnailService
{
    Task<(Thumbnail small, Thumbnail large)> GeneratePreviewsAsync(
     string filePath,
     string uuid = "");
}

/*
 * Reads FileMetadata either from a file path or from a JSON string.
 */
using ObleVex.Core.Models.Requests;

namespace ObleVex.Core.Services;

public interface IMetadataService
{
    Task<FileMetadata> AnalyzeFileAsync(string filePath, CancellationToken ct = default);
    FileMetadata ParseMetadata(string jsonMetadata);
}

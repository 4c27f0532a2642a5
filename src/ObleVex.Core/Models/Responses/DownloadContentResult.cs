using System.Text.Json.Serialization;

namespace ObleVex.Core.Models.Responses;

/// <summary>
/// Encapsulates the binary output state generated from the vault content download streaming execution.
/// </summary>
public class DownloadContentResult : ServiceOperationResult
{
    /// <summary> Raw binary byte stream containing the requested file payload. Client disposal is required when finished. </summary>
    [JsonIgnore]
    public Stream? FileStream { get; set; }

    /// <summary> The formatted output filename submitted by the server configuration headers. </summary>
    [JsonIgnore]
    public string? FileName { get; set; }
}

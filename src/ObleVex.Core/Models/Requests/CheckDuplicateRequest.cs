namespace ObleVex.Core.Models.Requests;

/// <summary>
/// Represents the optimized verification payload layout execution request.
/// Checks if a physical file asset already exists within the cloud repository using its hashing signature.
/// </summary>
public class CheckDuplicateRequest
{
    /// <summary>
    /// The client-side calculated hexadecimal checksum string of the physical file binary contents.
    /// </summary>
    public required string Checksum { get; set; }
}

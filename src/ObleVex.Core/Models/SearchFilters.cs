/*
 * Immutable record of four optional search criteria, each may be null.
 */
namespace ObleVex.Core.Models;

public sealed record SearchFilters(string? NameContains, DateTime? UploadFromUtc, DateTime? UploadToUtc, string? Extensions);

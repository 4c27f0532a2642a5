/*
 * Extracts tag lists, or a structured search query, from request objects.
 */
using ObleVex.Core.Models.Requests;
using ObleVex.Core.Models.Responses;

namespace ObleVex.Core.Services;

public interface ITagExtractionService
{
    Task<ServiceListResult<string>> ExtractTagsAsync(TagExtractionRequest request);

    Task<ServiceSearchQueryResult> ExtractSearchQueryAsync(SearchQueryExtractionRequest request);
}

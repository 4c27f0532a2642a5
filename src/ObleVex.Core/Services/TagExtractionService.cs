/*
 * Sends text-extraction requests to two tag routes as async POST calls through the inherited
 * SendPostRequestAsync, with "StandardApiClient" as the client name. ExtractTagsAsync returns a
 * list of strings, and ExtractSearchQueryAsync returns a search query result. Each method brackets
 * the call with START and END log lines.
 */
using System.Net.Http;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Models.Requests;
using ObleVex.Core.Models.Responses;

namespace ObleVex.Core.Services;

public class TagExtractionService : BaseHttpClient, ITagExtractionService
{
    private readonly string _logContext;

    public TagExtractionService(IHttpClientFactory httpClientFactory, IConnectivityProvider connectivityProvider)
        : base(httpClientFactory, connectivityProvider, "StandardApiClient")
    {
        _logContext = GetType().Name;
        Tracer.Log(LogLevel.Debug, LogCategory.Service, _logContext, "TagExtractionService initialized with shared Standard Client.");
    }

    public async Task<ServiceListResult<string>> ExtractTagsAsync(TagExtractionRequest request)
    {
        Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "ExtractTagsAsync START");
        // The result is returned as produced by the base helper.
        var result = await SendPostRequestAsync<TagExtractionRequest, ServiceListResult<string>>(
            "Tag/ExtractTags",
            request, -1, -3
        );
        // Skipped if the awaited call throws.
        Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "ExtractTagsAsync END");
        return result;
    }

    public async Task<ServiceSearchQueryResult> ExtractSearchQueryAsync(SearchQueryExtractionRequest request)
    {
        Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "ExtractSearchQueryAsync START");
        // The same integer pair as ExtractTagsAsync is passed unchanged to the helper.
        var result = await SendPostRequestAsync<SearchQueryExtractionRequest, ServiceSearchQueryResult>(
            "Tag/ExtractSearchQuery",
            request, -1, -3
        );
        Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "ExtractSearchQueryAsync END");
        return result;
    }
}

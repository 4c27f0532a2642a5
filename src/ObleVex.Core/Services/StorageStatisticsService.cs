/*
 * Wraps the storage summary endpoint as one async POST call through the inherited
 * SendPostRequestAsync, using the client name "StandardApiClient". The method logs START, sends
 * the request to a consumption route and logs END before returning the single-item result
 * unchanged.
 */
using System.Net.Http;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Models.Requests;
using ObleVex.Core.Models.Responses;

namespace ObleVex.Core.Services;

public class StorageStatisticsService : BaseHttpClient, IStorageStatisticsService
{
    private readonly string _logContext;

    public StorageStatisticsService(IHttpClientFactory httpClientFactory, IConnectivityProvider connectivityProvider)
        : base(httpClientFactory, connectivityProvider, "StandardApiClient")
    {
        // Read once here and reused by every log call in this instance.
        _logContext = GetType().Name;
        Tracer.Log(LogLevel.Debug, LogCategory.Service, _logContext, "StorageStatisticsService initialized with shared Standard Client.");
    }

    public async Task<ServiceSingleResult<StorageSummary>> GetStorageSummary(SpaceDetailsRequest request)
    {
        Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "GetStorageSummary START");
        // The integer pair is passed unchanged to the base helper.
        var result = await SendPostRequestAsync<SpaceDetailsRequest, ServiceSingleResult<StorageSummary>>(
            "Consumption/GetStorageSummary",
            request, -1, -3
        );
        Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "GetStorageSummary END");
        return result;
    }
}

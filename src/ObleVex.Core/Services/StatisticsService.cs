/*
 * Exposes four statistics endpoints as async POST calls made through the inherited
 * SendPostRequestAsync. The name "StandardApiClient" is handed to the base class together with the
 * injected factory and connectivity provider. Each method logs START, sends its request object to
 * a relative route, logs END and returns the base call's result unchanged. The only own state is
 * the log context name, set once in the constructor.
 */
using System.Net.Http;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Models.Requests;
using ObleVex.Core.Models.Responses;

namespace ObleVex.Core.Services;

public class StatisticsService : BaseHttpClient, IStatisticsService
{
    /// <summary>
    /// Taken from the runtime type, so a subclass would log under its own name.
    /// </summary>
    private readonly string _logContext;

    public StatisticsService(IHttpClientFactory httpClientFactory, IConnectivityProvider connectivityProvider)
        : base(httpClientFactory, connectivityProvider, "StandardApiClient")
    {
        _logContext = GetType().Name;
        Tracer.Log(LogLevel.Debug, LogCategory.Service, _logContext, "StatisticsService initialized with shared Standard Client.");
    }

    public async Task<ServiceListResult<CategoryStatistics>> GetUserCategoryStatisticsAsync(StatsRequest request)
    {
        Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "GetUserCategoryStatisticsAsync START");
        // The two negative integers go unchanged to the base helper; every call in this class
        // passes the same pair.
        var result = await SendPostRequestAsync<StatsRequest, ServiceListResult<CategoryStatistics>>(
            "Statistics/GetUserCategoryStatistics",
            request, -1, -3
        );
        // Reached only when the awaited call returns; if it throws, this END line is never logged.
        Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "GetUserCategoryStatisticsAsync END");
        return result;
    }

    public async Task<ServiceListResult<CategoryExtensionsStatistics>> GetExtensionStatsByCategory(CategoryStatsRequest request)
    {
        Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "GetExtensionStatsByCategory START");
        // This route takes a CategoryStatsRequest, while the other three routes here take a
        // StatsRequest.
        var result = await SendPostRequestAsync<CategoryStatsRequest, ServiceListResult<CategoryExtensionsStatistics>>(
            "Statistics/GetExtensionStatsByCategory",
            request, -1, -3
        );
        Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "GetExtensionStatsByCategory END");
        return result;
    }

    public async Task<ServiceListResult<ActivityTrend>> GetUserActivityTrend(StatsRequest request)
    {
        Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "GetUserActivityTrend START");
        var result = await SendPostRequestAsync<StatsRequest, ServiceListResult<ActivityTrend>>(
            "Statistics/GetUserActivityTrend",
            request, -1, -3
        );
        Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "GetUserActivityTrend END");
        return result;
    }

    public async Task<ServiceListResult<TagUsageStat>> GetUserTagsUsageStatsAsync(StatsRequest request)
    {
        Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "GetUserTagsUsageStatsAsync START");
        // The route says "Tag", singular, unlike the method name; only this string is sent, so it
        // alone must match the server action.
        var result = await SendPostRequestAsync<StatsRequest, ServiceListResult<TagUsageStat>>(
            "Statistics/GetUserTagUsageStats",
            request, -1, -3
        );
        Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "GetUserTagsUsageStatsAsync END");
        return result;
    }
}

/*
 * User statistics queries: category totals, extensions within a category, activity trend, and tag
 * usage. Each returns a ServiceListResult, and all take a StatsRequest except the extension query.
 */
using ObleVex.Core.Models.Requests;
using ObleVex.Core.Models.Responses;

namespace ObleVex.Core.Services;

public interface IStatisticsService
{
    Task<ServiceListResult<CategoryStatistics>> GetUserCategoryStatisticsAsync(StatsRequest request);

    /// <summary>
    /// Takes the narrower CategoryStatsRequest instead of StatsRequest.
    /// </summary>
    Task<ServiceListResult<CategoryExtensionsStatistics>> GetExtensionStatsByCategory(
      CategoryStatsRequest request);

    Task<ServiceListResult<ActivityTrend>> GetUserActivityTrend(StatsRequest request);

    Task<ServiceListResult<TagUsageStat>> GetUserTagsUsageStatsAsync(StatsRequest request);
}

/*
 * Returns one StorageSummary for a SpaceDetailsRequest.
 */
using ObleVex.Core.Models.Requests;
using ObleVex.Core.Models.Responses;

namespace ObleVex.Core.Services;

public interface IStorageStatisticsService
{
    Task<ServiceSingleResult<StorageSummary>> GetStorageSummary(SpaceDetailsRequest request);
}

/*
 * A contract to detect technical errors in operation results and handle them asynchronously.
 */
using ObleVex.Core.Models.Responses;

namespace LannoTro.Services;

public interface IServiceErrorHandler
{
    bool IsTechnicalError(ServiceOperationResult result);
    Task<bool> HandleTechnicalErrorAsync(ServiceOperationResult result);
}

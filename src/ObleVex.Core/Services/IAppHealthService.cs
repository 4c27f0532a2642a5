/*
 * Runs a critical check and returns its HealthReport asynchronously.
 */
namespace ObleVex.Core.Services;

public interface IAppHealthService
{
    Task<HealthReport> RunCriticalCheckAsync();
}

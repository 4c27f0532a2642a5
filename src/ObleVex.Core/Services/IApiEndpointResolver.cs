/*
 * Supplies the API base address, plain or with trace.
 */
namespace ObleVex.Core.Services;

public interface IApiEndpointResolver
{
    string GetBaseUrl();
    string GetBaseUrlWithTrace();
}

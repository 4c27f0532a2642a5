/*
 * Checks session state for a keyauth and returns an operation result.
 */
using ObleVex.Core.Models.Responses;

namespace ObleVex.Core.Services;

public interface ISessionCheckService
{
    Task<ServiceOperationResult> CheckSession(string keyauth);
}

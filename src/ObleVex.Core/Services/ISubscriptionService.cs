/*
 * Gets subscription info for a keyauth.
 */
using ObleVex.Core.Models.Responses;

namespace ObleVex.Core.Services;

public interface ISubscriptionService
{
    Task<SubscriptionInfoResult> GetInfo(string keyauth);
}

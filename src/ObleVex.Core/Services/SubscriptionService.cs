/*
 * Fetches subscription information for an authentication key by wrapping it in a UserRequest and
 * posting it through the inherited SendPostRequestAsync. The base class receives
 * "StandardApiClient" as its client name.
 */
using System.Net.Http;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Models.Requests;
using ObleVex.Core.Models.Responses;

namespace ObleVex.Core.Services;

public class SubscriptionService : BaseHttpClient, ISubscriptionService
{
    private readonly string _logContext;

    public SubscriptionService(IHttpClientFactory httpClientFactory, IConnectivityProvider connectivityProvider)
        : base(httpClientFactory, connectivityProvider, "StandardApiClient")
    {
        _logContext = GetType().Name;
        Tracer.Log(LogLevel.Debug, LogCategory.Service, _logContext, "SubscriptionService initialized with shared Standard Client.");
    }

    public async Task<SubscriptionInfoResult> GetInfo(string keyauth)
    {
        Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "GetInfo START");

        // Construction de la requête typée
        var request = new UserRequest { Keyauth = keyauth };
        // Awaited and returned directly, so no END line follows; this call passes -70 and -72 to
        // the helper instead of -1 and -3.
        return await SendPostRequestAsync<UserRequest, SubscriptionInfoResult>("Subscription/GetInfo", request, -70, -72);
    }
}

/*
 * Sends the caller's auth key to the "User/CheckSession" endpoint through the shared base HTTP
 * client and returns the resulting ServiceOperationResult. The constructor binds to the
 * "StandardApiClient" named client, and CheckSession is the only call it exposes.
 */
using System.Net.Http;
using System.Threading.Tasks;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Models.Requests;
using ObleVex.Core.Models.Responses;

namespace ObleVex.Core.Services
{
    public class SessionCheckService : BaseHttpClient, ISessionCheckService
    {
        private readonly string _logContext;

        public SessionCheckService(IHttpClientFactory httpClientFactory,
            IConnectivityProvider connectivityProvider)
            : base(httpClientFactory, connectivityProvider, "StandardApiClient")
        {
            _logContext = GetType().Name;
            Tracer.Log(LogLevel.Debug, LogCategory.Service, _logContext, $"{nameof(SessionCheckService)} initialized with shared Standard Client.");
        }

        /// <summary>
        /// The key goes into a UserRequest body unchecked. The result is whatever
        /// SendPostRequestAsync yields for this endpoint, with the two negative codes passed to it
        /// as they stand.
        /// </summary>
        public async Task<ServiceOperationResult> CheckSession(string keyauth)
        {
            Tracer.Log(LogLevel.Debug, LogCategory.Service, _logContext, $"{nameof(CheckSession)} START");
            var request = new UserRequest
            {
                Keyauth = keyauth
            };
            return await SendPostRequestAsync<UserRequest, ServiceOperationResult>(
                "User/CheckSession",
                request,
                -88,
                -90);
        }
    }
}

/*
 * Thin wrappers that post a CountriesRequest to three Country endpoints through the shared
 * "StandardApiClient" named client and return the response as a list of Country. Each method logs
 * START, awaits the base SendPostRequestAsync with the same pair -1 and -3, logs END and returns
 * the result unchanged. The three methods therefore differ only in endpoint path and log text.
 */
using System.Net.Http;
using System.Threading.Tasks;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Models.Requests;
using ObleVex.Core.Models.Responses;

namespace ObleVex.Core.Services
{
    public class CountriesInfoService : BaseHttpClient, ICountriesInfoService
    {
        private readonly string _logContext;

        public CountriesInfoService(IHttpClientFactory httpClientFactory, IConnectivityProvider connectivityProvider)
            : base(httpClientFactory, connectivityProvider, "StandardApiClient") // Pull from Shared Pool
        {
            _logContext = GetType().Name;
            Tracer.Log(LogLevel.Debug, LogCategory.Service, _logContext, "CountriesInfoService initialized with shared Standard Client.");
        }

        public async Task<ServiceListResult<Country>> GetCountriesAsync(CountriesRequest request)
        {
            Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "GetCountriesAsync START");
            // END is logged whenever the helper returns, whether the result reports success or
            // failure; it is skipped only if the helper throws.
            var result = await SendPostRequestAsync<CountriesRequest, ServiceListResult<Country>>("Country/GetCountriesInfo", request, -1, -3);
            Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "GetCountriesAsync END");
            return result;
        }

        /// <summary>
        /// Uses the same request type, result type and -1/-3 pair as GetCountriesAsync; only the
        /// path differs.
        /// </summary>
        public async Task<ServiceListResult<Country>> GetCountryLanguagesAsync(CountriesRequest request)
        {
            Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "GetCountryLanguagesAsync START");
            var result = await SendPostRequestAsync<CountriesRequest, ServiceListResult<Country>>("Country/GetCountryLanguages", request, -1, -3);
            Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "GetCountryLanguagesAsync END");
            return result;
        }

        /// <summary>
        /// Same pattern again, with the path "Country/GetCountryBaseCultureInfo".
        /// </summary>
        public async Task<ServiceListResult<Country>> GetCountryBaseCultureInfoAsync(CountriesRequest request)
        {
            Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "GetCountryBaseCultureInfoAsync START");
            var result = await SendPostRequestAsync<CountriesRequest, ServiceListResult<Country>>("Country/GetCountryBaseCultureInfo", request, -1, -3);
            Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "GetCountryBaseCultureInfoAsync END");
            return result;
        }
    }
}

/*
 * Fetches country lists, country languages or base culture info. All three take a CountriesRequest
 * and return Country lists.
 */
using ObleVex.Core.Models.Responses;

namespace ObleVex.Core.Services;

public interface ICountriesInfoService
{
    Task<ServiceListResult<Country>> GetCountriesAsync(Models.Requests.CountriesRequest request);
    Task<ServiceListResult<Country>> GetCountryLanguagesAsync(Models.Requests.CountriesRequest request);
    Task<ServiceListResult<Country>> GetCountryBaseCultureInfoAsync(Models.Requests.CountriesRequest request);
}

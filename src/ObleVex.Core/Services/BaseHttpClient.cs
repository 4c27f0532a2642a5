/*
 * Derived API services use this class to POST requests, with transport failures returned as
 * results instead of thrown. SendPostRequestAsync and SendMultipartRequestAsync only build the
 * HttpRequestMessage. Both hand it to SendAsync, which checks connectivity, then sends on the
 * named client created once in the constructor. A success body is read as the response type. An
 * HTTP failure becomes a result whose kind comes from MapHttpStatus, with its code taken from the
 * server body when that body names one. Exceptions are sorted by type, and the caller's two codes
 * fill RetCode when the server gave none.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Models.Responses;

namespace ObleVex.Core.Services
{
    /// <summary>
    /// Base of the services calling the vault API: posts JSON or multipart requests on a named HttpClient
    /// and turns every transport failure into a result carrying its <see cref="ServiceErrorKind"/>.
    /// Each endpoint gives two client error codes: the first for a missing connection,
    /// the second for a request that failed on its way (timeout, unreachable server, unreadable answer).
    /// </summary>
    public abstract class BaseHttpClient
    {
        private readonly IConnectivityProvider _connectivityProvider;
        private readonly string _baseLogContext;

        protected BaseHttpClient(IHttpClientFactory httpClientFactory, IConnectivityProvider connectivityProvider, string clientName)
        {
            _connectivityProvider = connectivityProvider;
            _baseLogContext = GetType().Name;
            HttpClientInstance = httpClientFactory.CreateClient(clientName);
        }

        /// <summary> The named client, with the API base address. </summary>
        protected HttpClient HttpClientInstance { get; }

        /// <summary>
        /// Posts <paramref name="request"/> as JSON to <paramref name="endpoint"/> and reads the JSON result.
        /// </summary>
        protected Task<TResponse> SendPostRequestAsync<TRequest, TResponse>(string endpoint, TRequest request, short noConnectionRetCode, short failureRetCode,
            CancellationToken cancellationToken = default)
            where TResponse : ServiceOperationResult, new()
        {
            // SendAsync disposes this message and, with it, the JSON content.
            var message = new HttpRequestMessage(HttpMethod.Post, endpoint) { Content = JsonContent.Create(request) };
            return SendAsync<TResponse>(endpoint, message, cancellationToken, noConnectionRetCode, failureRetCode);
        }

        /// <summary>
        /// Posts a multipart form with extra headers to <paramref name="endpoint"/> and reads the JSON result.
        /// </summary>
        protected Task<TResponse> SendMultipartRequestAsync<TResponse>(string endpoint, MultipartFormDataContent content, Dictionary<string, string> headers,
            CancellationToken cancellationToken, short noConnectionRetCode, short failureRetCode)
            where TResponse : ServiceOperationResult, new()
        {
            var message = new HttpRequestMessage(HttpMethod.Post, endpoint) { Content = content };
            // The false result of TryAddWithoutValidation is not checked, so a header that the
            // request header collection refuses is left out without notice.
            foreach (var header in headers)
                message.Headers.TryAddWithoutValidation(header.Key, header.Value);
            return SendAsync<TResponse>(endpoint, message, cancellationToken, noConnectionRetCode, failureRetCode);
        }

        /// <summary>
        /// Builds a technical failure result.
        /// </summary>
        protected static TResult Error<TResult>(ServiceErrorKind kind, short retCode, string retCodeConstant, string message)
            where TResult : ServiceOperationResult, new()
        {
            // Only ErrorKind, RetCode, RetCodeConstant and Message are set; every other member of
            // the new TResult keeps its default.
            return new TResult { ErrorKind = kind, RetCode = retCode, RetCodeConstant = retCodeConstant, Message = message };
        }

        /// <summary>
        /// Maps an HTTP failure status to the kind of error the app reacts to.
        /// </summary>
        protected static ServiceErrorKind MapHttpStatus(int statusCode) => statusCode switch
        {
            401 or 403 => ServiceErrorKind.SessionExpired,
            408 or 504 => ServiceErrorKind.Timeout,
            429 => ServiceErrorKind.RateLimited,
            502 or 503 => ServiceErrorKind.ServerUnreachable,
            _ => ServiceErrorKind.ServerError
        };

        private async Task<TResponse> SendAsync<TResponse>(string endpoint, HttpRequestMessage message, CancellationToken cancellationToken,
            short noConnectionRetCode, short failureRetCode)
            where TResponse : ServiceOperationResult, new()
        {
            // Used only as a log prefix, for example POST:Content/GetContent.
            string methodName = $"POST:{endpoint}";

            // Disposal here covers every return path, including the offline return. Content passed
            // in by a caller, such as a multipart form, is disposed too and cannot be sent again.
            using (message)
            {
                // Checked before any send, so an offline device gets NoInternet with
                // noConnectionRetCode without reaching the network.
                if (!_connectivityProvider.IsConnected)
                {
                    Tracer.Log(LogLevel.Warning, LogCategory.Service, _baseLogContext, $"{methodName} - Aborted: Network unavailable.");
                    return Error<TResponse>(ServiceErrorKind.NoInternet, noConnectionRetCode, "ERROR_NO_INTERNET", "No internet connection available.");
                }

                try
                {
                    using HttpResponseMessage response = await HttpClientInstance.SendAsync(message, cancellationToken);
                    int statusCode = (int)response.StatusCode;

                    if (response.IsSuccessStatusCode)
                    {
                        var result = await response.Content.ReadFromJsonAsync<TResponse>(cancellationToken);
                        // ReadFromJsonAsync gives null for a body that is the JSON literal null;
                        // that case becomes InvalidResponse with failureRetCode.
                        if (result == null)
                            return Error<TResponse>(ServiceErrorKind.InvalidResponse, failureRetCode, "ERROR_INVALID_RESPONSE", "Empty response.");
                        return result;
                    }

                    Tracer.Log(LogLevel.Error, LogCategory.Service, _baseLogContext, $"{methodName} - HTTP Transmission Failure: {statusCode}");
                    // Status 429 is handled before the general mapping and gets the fixed RetCode
                    // -429, the same value as ReturnCode.PUK_SENDING_TOO_SOON. Its body is not
                    // read.
                    if (statusCode == 429)
                        return Error<TResponse>(ServiceErrorKind.RateLimited, -429, "RATE_LIMITED", "Too many requests.");

                    // The status itself becomes RetCode; for example, 503 gives ServerUnreachable
                    // with RetCode 503.
                    var failure = Error<TResponse>(MapHttpStatus(statusCode), (short)statusCode, "ERROR_HTTP_GENERIC", $"HTTP Error: {statusCode}");

                    // A refused session comes with the server's result body saying why (SESSION_REPLACED, ...).
                    var body = await ReadFailureBodyAsync(response);
                    // A null body or an empty RetCodeConstant keeps the status-based values.
                    // Otherwise code, constant and message come from the server, but ErrorKind
                    // stays as mapped, so a 401 stays SessionExpired.
                    if (!string.IsNullOrEmpty(body?.RetCodeConstant))
                    {
                        failure.RetCode = body.RetCode;
                        failure.RetCodeConstant = body.RetCodeConstant;
                        failure.Message = body.Message;
                    }
                    return failure;
                }
                catch (OperationCanceledException ex) when (cancellationToken.IsCancellationRequested)
                {
                    // The filter on the caller's token tells a requested cancellation apart from
                    // an HttpClient timeout, which also surfaces as OperationCanceledException.
                    Tracer.Log(LogLevel.Info, LogCategory.Service, _baseLogContext, $"{methodName} - Canceled.");
                    return Error<TResponse>(ServiceErrorKind.Canceled, failureRetCode, "ERROR_CANCELED", ex.Message);
                }
                catch (OperationCanceledException ex)
                {
                    // Any cancellation while the caller's token is not cancelled, such as
                    // HttpClient.Timeout elapsing, is reported as Timeout.
                    Tracer.Log(LogLevel.Warning, LogCategory.Service, _baseLogContext, $"{methodName} - Timeout: {ex.Message}");
                    return Error<TResponse>(ServiceErrorKind.Timeout, failureRetCode, "ERROR_TIMEOUT", ex.Message);
                }
                catch (HttpRequestException ex)
                {
                    // Failures to connect or transfer end here as ServerUnreachable with
                    // failureRetCode.
                    Tracer.Log(LogLevel.Error, LogCategory.Service, _baseLogContext, $"{methodName} - Server unreachable: {ex.Message}");
                    return Error<TResponse>(ServiceErrorKind.ServerUnreachable, failureRetCode, "ERROR_SERVER_UNREACHABLE", ex.Message);
                }
                catch (JsonException ex)
                {
                    // Reached when a success body cannot be parsed as TResponse; failure bodies do
                    // not reach it, because ReadFailureBodyAsync catches its own errors.
                    Tracer.Log(LogLevel.Error, LogCategory.Service, _baseLogContext, $"{methodName} - Invalid response: {ex.Message}");
                    return Error<TResponse>(ServiceErrorKind.InvalidResponse, failureRetCode, "ERROR_INVALID_RESPONSE", ex.Message);
                }
                catch (Exception ex)
                {
                    // Catch-all, so no exception raised inside the try leaves SendAsync; it maps
                    // to ClientError.
                    Tracer.Log(LogLevel.Critical, LogCategory.Service, _baseLogContext, $"{methodName} - FATAL EXCEPTION: {ex.Message}");
                    return Error<TResponse>(ServiceErrorKind.ClientError, failureRetCode, "ERROR_CLIENT_EXCEPTION", ex.Message);
                }
            }
        }

        /// <summary>
        /// Called only after a non-success status other than 429. No cancellation token is passed,
        /// so the caller cannot stop this read.
        /// </summary>
        private static async Task<ServiceOperationResult?> ReadFailureBodyAsync(HttpResponseMessage response)
        {
            try
            {
                return await response.Content.ReadFromJsonAsync<ServiceOperationResult>();
            }
            catch (Exception)
            {
                // Any read or parse failure, such as a non-JSON error page, yields null, so the
                // status-based failure is returned unchanged.
                return null;
            }
        }
    }
}

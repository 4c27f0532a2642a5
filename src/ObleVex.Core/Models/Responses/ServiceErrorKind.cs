/*
 * Classifies why a service call failed, with None for no failure.
 */
namespace ObleVex.Core.Models.Responses;

public enum ServiceErrorKind
{
    None,
    NoInternet,
    Timeout,
    ServerUnreachable,
    ServerError,
    RateLimited,
    InvalidResponse,
    ClientError,
    SessionExpired,
    Canceled,
    /// <summary>
    /// These aliases reuse earlier values, so Connectivity equals NoInternet. A switch cannot list
    /// both names as separate cases.
    /// </summary>
    Connectivity = NoInternet,
    Busy = RateLimited,
    ServiceUnavailable = ServerUnreachable,
    RequestRejected = ServerError,
    AuthenticationRequired = SessionExpired,
    Unknown = ClientError
}

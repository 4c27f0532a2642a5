using System.Text.Json;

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
    Canceled
}

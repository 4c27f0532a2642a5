/*
 * Reports support, then awaits an incoming SMS text, cancellable.
 */
namespace ObleVex.Core.Services;

public interface ISmsOtpReaderService
{
    bool IsSupported { get; }
    Task<string> WaitForSmsAsync(CancellationToken cancellationToken = default);
}

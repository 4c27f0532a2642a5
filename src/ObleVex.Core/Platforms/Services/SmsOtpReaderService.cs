/*
 * Reports SMS one-time-code reading as unsupported and completes every wait immediately with null,
 * ignoring the cancellation token.
 */
using ObleVex.Core.Services;

namespace ObleVex.Core.Platforms.Services
{
    public class SmsOtpReaderService : ISmsOtpReaderService
    {
        public bool IsSupported => false;

        public Task<string?> WaitForSmsAsync(CancellationToken cancellationToken = default)
        {
            return Task.FromResult<string?>(null);
        }
    }
}

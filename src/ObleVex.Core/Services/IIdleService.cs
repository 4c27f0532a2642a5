/*
 * Idle timer that raises IdleTimeoutReached. It can be enabled, reset, and configured through
 * either a TimeSpan or seconds.
 */
using System;

namespace ObleVex.Core.Services;

public interface IIdleService
{
    event Action IdleTimeoutReached;

    void SetEnabled(bool enabled);
    void ResetTimer();
    void Configure(TimeSpan timeout);

    void SetTimeoutSeconds(int seconds);
    int GetTimeoutSeconds();
}

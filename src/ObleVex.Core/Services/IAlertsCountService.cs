/*
 * Tracks whether alerts exist and raises Changed for listeners.
 */
namespace ObleVex.Core.Services;

public interface IAlertsCountService
{
    bool HasAlerts { get; }

    event Action Changed;

    Task RefreshAsync();
}

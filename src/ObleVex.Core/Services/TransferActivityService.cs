/*
 * Counts overlapping transfers under a single lock so the idle service stays disabled while any
 * transfer runs and is re-enabled once the count returns to zero.
 */
namespace ObleVex.Core.Services;

public class TransferActivityService : ITransferActivityService
{
    private readonly IIdleService _idleService;
    private int _activeCount = 0;
    private readonly object _lock = new();

    public TransferActivityService(IIdleService idleService)
    {
        _idleService = idleService;
    }

    public void BeginTransfer()
    {
        lock (_lock)
        {
            _activeCount++;
            // Only the 0→1 step disables: two begins give counts 1 then 2, with one
            // SetEnabled(false).
            if (_activeCount == 1)
            {
                _idleService.SetEnabled(false); // Désactive le timer à la première activité
            }
        }
    }

    public void EndTransfer()
    {
        lock (_lock)
        {
            // Unmatched ends keep the count at zero, and SetEnabled(true) then runs again.
            if (_activeCount > 0)
            {
                _activeCount--;
            }
            if (_activeCount == 0)
            {
                _idleService.SetEnabled(true); // Réactive le timer quand tout le monde a fini
            }
        }
    }
}

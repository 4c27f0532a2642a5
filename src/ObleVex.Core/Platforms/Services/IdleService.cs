/*
 * Raises IdleTimeoutReached on the main thread after a stretch of time with no ResetTimer call
 * while the service is enabled. The interval is persisted in the settings store under one key and
 * loaded at construction, with the injected default as fallback. The timer is one-shot and runs
 * only between SetEnabled(true) and SetEnabled(false); each ResetTimer restarts the countdown from
 * zero.
 */
using System.Timers;
using ObleVex.Core.Services;

namespace ObleVex.Core.Platforms.Services
{
    public class IdleService : IIdleService
    {
        private readonly System.Timers.Timer _timer = new();
        private bool _isEnabled; // off until sign-in (NavigationChromeService.IsPostLoginPhase)
        private const string SettingsKey = "IdleTimeoutSeconds";

        public event Action? IdleTimeoutReached;

        private readonly ILocalSettingsStore _settingsStore;

        public IdleService(ILocalSettingsStore settingsStore, Core.Configuration.IdleSettings defaultSettings)
        {
            _settingsStore = settingsStore;
            // Elapsed fires on a thread-pool thread, so the event is marshalled to the main thread
            // for UI handlers.
            _timer.Elapsed += (s, e) => MainThread.BeginInvokeOnMainThread(() => IdleTimeoutReached?.Invoke());
            _timer.AutoReset = false;

            // Legge il timeout persistente. Se non esiste, usa il DEFAULT DALLA CONFIGURAZIONE CENTRALIZZATA IDLE_SETTINGS
            var savedTimeout = _settingsStore.Get<int>(SettingsKey, defaultSettings.IdleTimeoutSeconds);
            
            // System.Timers.Timer requires a positive interval, so a stored or default value of
            // zero or less makes this assignment throw.
            _timer.Interval = TimeSpan.FromSeconds(savedTimeout).TotalMilliseconds;
        }

        public void SetTimeoutSeconds(int seconds)
        {
            _settingsStore.Set(SettingsKey, seconds);
            Configure(TimeSpan.FromSeconds(seconds));
        }

        public int GetTimeoutSeconds()
        {
            // Derived from the live interval rather than the store. For example, 90 s is stored as
            // 90000 ms, and 90000 / 1000 gives 90; any fractional seconds are truncated.
            return (int)(_timer.Interval / 1000);
        }

        public void Configure(TimeSpan timeout)
        {
            _timer.Interval = timeout.TotalMilliseconds;
            ResetTimer();
        }

        public void ResetTimer()
        {
            if (!_isEnabled) return;
            _timer.Stop();
            _timer.Start();
        }

        public void SetEnabled(bool enabled)
        {
            _isEnabled = enabled;
            if (!_isEnabled)
            {
                _timer.Stop();
            }
            else
            {
                ResetTimer();
            }
        }
    }
}

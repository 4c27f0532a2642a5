/*
 * Persists settings through MAUI Preferences and keeps an in-memory copy of every value written
 * during this session.
 */
using System.Text.Json;
using ObleVex.Core.Services;

namespace ObleVex.Core.Platforms.Services
{
    public class LocalSettingsStore : ILocalSettingsStore
    {
        // Cache in memoria per evitare letture/deserializzazioni ripetute in sessione
        private readonly Dictionary<string, object> _sessionCache = new();

        public void Set<T>(string key, T value)
        {
            _sessionCache[key] = value!; // Aggiorna cache
            Preferences.Default.Set(key, value); // Persisti
        }

        public T? Get<T>(string key, T? defaultValue = default)
        {
            // A cached value takes priority over Preferences and over the default. It is cast to
            // T, so reading a key as a different type than it was set with throws
            // InvalidCastException.
            if (_sessionCache.TryGetValue(key, out var cached))
                return (T?)cached;

            return Preferences.Default.Get(key, defaultValue);
        }
    }
}

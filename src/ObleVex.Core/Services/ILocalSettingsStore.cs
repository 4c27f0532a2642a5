/*
 * Generic key-value settings store; Get returns defaultValue as fallback.
 */
namespace ObleVex.Core.Services;

public interface ILocalSettingsStore
{
    void Set<T>(string key, T value);
    T Get<T>(string key, T defaultValue = default);
}

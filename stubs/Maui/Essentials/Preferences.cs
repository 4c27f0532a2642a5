// Stand-in for Microsoft.Maui.Essentials: Preferences / IPreferences (Microsoft.Maui.Storage).
// Values persist as JSON in preferences.json under FileSystem.Current.AppDataDirectory; setting null removes the key.
using System.Text.Json;

namespace Microsoft.Maui.Storage;

public partial interface IPreferences
{
    T Get<T>(string key, T defaultValue);
    void Set<T>(string key, T value);
}

public static partial class Preferences
{
    private static IPreferences _default;

    public static IPreferences Default
    {
        get => _default ??= new PreferencesImplementation();
        set => _default = value;
    }
}

public partial class PreferencesImplementation : IPreferences
{
    private readonly object _gate = new();
    private string _loadedPath;
    private Dictionary<string, JsonElement> _values;

    /// <summary>
    /// Get and Set here take any type System.Text.Json can serialize. MAUI's Preferences accepts
    /// only basic types such as string, bool, int, double and DateTime, and throws
    /// NotSupportedException for others.
    /// </summary>
    public T Get<T>(string key, T defaultValue)
    {
        lock (_gate)
        {
            if (!Load().TryGetValue(key, out var stored))
                return defaultValue;
            try { return stored.Deserialize<T>(); }
            catch (JsonException) { return defaultValue; }
        }
    }

    public void Set<T>(string key, T value)
    {
        lock (_gate)
        {
            var values = Load();
            if (value == null)
                values.Remove(key);
            else
                values[key] = JsonSerializer.SerializeToElement(value);
            File.WriteAllText(_loadedPath, JsonSerializer.Serialize(values));
        }
    }

    // The file is read once per data folder; a new OBLEVEX_DATA_DIR means another file.
    private Dictionary<string, JsonElement> Load()
    {
        var path = Path.Combine(FileSystem.Current.AppDataDirectory, "preferences.json");
        if (path != _loadedPath)
        {
            _values = File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)) ?? new()
                : new();
            _loadedPath = path;
        }
        return _values;
    }
}

// Stand-in for Microsoft.Maui.Essentials: AppInfo / IAppInfo and the AppTheme enum (Microsoft.Maui.ApplicationModel).
// The version is the running program's (entry assembly) version, as Windows reports it for an unpackaged app;
// the build is its last segment. The host may set Current (or the strings) to the app's own version.
using System.Reflection;

namespace Microsoft.Maui.ApplicationModel;

public enum AppTheme
{
    Unspecified,
    Light,
    Dark
}

public partial interface IAppInfo
{
    string VersionString { get; }
    string BuildString { get; }
}

public static partial class AppInfo
{
    private static IAppInfo _current;

    public static IAppInfo Current
    {
        get => _current ??= new AppInfoImplementation();
        set => _current = value;
    }

    public static string VersionString => Current.VersionString;

    public static string BuildString => Current.BuildString;
}

public partial class AppInfoImplementation : IAppInfo
{
    private static readonly Version EntryVersion = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0, 0, 0);

    public string VersionString { get; set; } = EntryVersion.ToString();

    public string BuildString { get; set; } = Math.Max(EntryVersion.Revision, 0).ToString();
}

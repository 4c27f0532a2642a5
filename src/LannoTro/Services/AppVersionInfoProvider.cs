using System.Reflection;
using LannoTro.Models;

namespace LannoTro.Services;

public sealed class AppVersionInfoProvider : IAboutInfoProvider
{
    public IEnumerable<AboutInfoItem> GetItems()
    {
        // Version without the build suffix: e.g. "1.0.8.0" -> "1.0.8"
        yield return new AboutInfoItem("UI_AboutVersionText", GetVersionWithoutBuild());
        // The build is listed separately, which is why the version line drops it.
        yield return new AboutInfoItem("UI_AboutBuildText",   AppInfo.Current.BuildString);
        yield return new AboutInfoItem("UI_AboutKernelText",  GetMauiVersion());
    }

    private static string GetVersionWithoutBuild()
    {
        // AppInfo.Current.VersionString is e.g. "1.0.8.0"; BuildString is "0" (last segment)
        var version = AppInfo.Current.VersionString;
        var parts = version.Split('.');
        // Only strip trailing segment when it matches the build
        if (parts.Length == 4 && parts[3] == AppInfo.Current.BuildString)
            return string.Join('.', parts[..3]);

        return version;
    }

    private static string GetMauiVersion()
    {
        // Use the informational version of the MAUI Controls assembly.
        // Falls back to the assembly version when it is missing.
        var asm = typeof(Microsoft.Maui.Controls.Element).Assembly;
        var info = asm.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        if (!string.IsNullOrWhiteSpace(info))
        {
            // Some builds append "+git.hash"; strip it for the cleaner display
            var plus = info!.IndexOf('+');
            return plus < 0 ? info : info[..plus];
        }

        // "?" when there is neither an informational version nor an assembly version.
        return asm.GetName().Version?.ToString() ?? "?";
    }
}

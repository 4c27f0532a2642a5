/*
 * Lists the device platform with its OS version, followed by the manufacturer and model.
 */
using LannoTro.Models;

namespace LannoTro.Services;

public sealed class DeviceInfoProvider : IAboutInfoProvider
{
    public IEnumerable<AboutInfoItem> GetItems()
    {
        var d = DeviceInfo.Current;
        yield return new AboutInfoItem("UI_AboutPlatformText", $"{d.Platform} {d.VersionString}");

        // Trim drops the separator space when the manufacturer or model is empty.
        var name = $"{d.Manufacturer} {d.Model}".Trim();
        yield return new AboutInfoItem("UI_AboutDeviceText", name);
    }
}

// Stand-in for Microsoft.Maui.Essentials: DeviceInfo / IDeviceInfo, DeviceIdiom and DevicePlatform (Microsoft.Maui.Devices).
// The stand-in plays the Windows host: platform WinUI, idiom Desktop (both settable, so a test can play another device).
// Manufacturer and model come from the machine's firmware description where the OS exposes it.
namespace Microsoft.Maui.Devices;

public readonly partial record struct DevicePlatform(string Name)
{
    public static DevicePlatform Android { get; } = new("Android");
    public static DevicePlatform iOS { get; } = new("iOS");
    public static DevicePlatform MacCatalyst { get; } = new("MacCatalyst");
    public static DevicePlatform WinUI { get; } = new("WinUI");

    public override string ToString() => Name;
}

public readonly partial record struct DeviceIdiom(string Name)
{
    public static DeviceIdiom Phone { get; } = new("Phone");
    public static DeviceIdiom Tablet { get; } = new("Tablet");
    public static DeviceIdiom Desktop { get; } = new("Desktop");

    public override string ToString() => Name;
}

public partial interface IDeviceInfo
{
    string Model { get; }
    string Manufacturer { get; }
    string VersionString { get; }
    DevicePlatform Platform { get; }
    DeviceIdiom Idiom { get; }
}

public static partial class DeviceInfo
{
    private static IDeviceInfo _current;

    public static IDeviceInfo Current
    {
        get => _current ??= new DeviceInfoImplementation();
        set => _current = value;
    }

    public static DevicePlatform Platform => Current.Platform;

    public static DeviceIdiom Idiom => Current.Idiom;
}

public partial class DeviceInfoImplementation : IDeviceInfo
{
    public string Model { get; set; } = ReadFirmwareField("product_name");
    public string Manufacturer { get; set; } = ReadFirmwareField("sys_vendor");
    public string VersionString { get; set; } = Environment.OSVersion.Version.ToString();
    public DevicePlatform Platform { get; set; } = DevicePlatform.WinUI;
    public DeviceIdiom Idiom { get; set; } = DeviceIdiom.Desktop;

    private static string ReadFirmwareField(string name)
    {
        try { return File.ReadAllText(Path.Combine("/sys/class/dmi/id", name)).Trim(); }
        catch (Exception) { return string.Empty; }
    }
}

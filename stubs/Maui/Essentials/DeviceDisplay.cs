// Stand-in for Microsoft.Maui.Essentials: DeviceDisplay / IDeviceDisplay, DisplayInfo, DisplayOrientation and
// DisplayInfoChangedEventArgs (Microsoft.Maui.Devices). A desktop screen is landscape; setting MainDisplayInfo
// (a rotation) raises MainDisplayInfoChanged.
namespace Microsoft.Maui.Devices;

public enum DisplayOrientation
{
    Unknown,
    Portrait,
    Landscape
}

public readonly partial struct DisplayInfo
{
    public DisplayInfo(DisplayOrientation orientation) => Orientation = orientation;

    public DisplayOrientation Orientation { get; }
}

public partial class DisplayInfoChangedEventArgs : EventArgs
{
    public DisplayInfoChangedEventArgs(DisplayInfo displayInfo) => DisplayInfo = displayInfo;

    public DisplayInfo DisplayInfo { get; }
}

public partial interface IDeviceDisplay
{
    DisplayInfo MainDisplayInfo { get; }
    event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;
}

public static partial class DeviceDisplay
{
    private static IDeviceDisplay _current;

    public static IDeviceDisplay Current
    {
        get => _current ??= new DeviceDisplayImplementation();
        set => _current = value;
    }
}

public partial class DeviceDisplayImplementation : IDeviceDisplay
{
    private DisplayInfo _mainDisplayInfo = new(DisplayOrientation.Landscape);

    public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;

    /// <summary>
    /// MAUI's MainDisplayInfo is read-only and read from the screen. Here it starts landscape, and
    /// every set raises MainDisplayInfoChanged, even with an unchanged value.
    /// </summary>
    public DisplayInfo MainDisplayInfo
    {
        get => _mainDisplayInfo;
        set
        {
            _mainDisplayInfo = value;
            MainDisplayInfoChanged?.Invoke(this, new DisplayInfoChangedEventArgs(value));
        }
    }
}

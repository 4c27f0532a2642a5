// Stand-in for Microsoft.Maui.Essentials: Vibration / IVibration (Microsoft.Maui.Devices).
// A desktop has no vibration motor: as on Windows, Vibrate throws FeatureNotSupportedException.
using Microsoft.Maui.ApplicationModel;

namespace Microsoft.Maui.Devices;

public partial interface IVibration
{
    void Vibrate(TimeSpan duration);
}

public static partial class Vibration
{
    private static IVibration _default;

    public static IVibration Default
    {
        get => _default ??= new VibrationImplementation();
        set => _default = value;
    }
}

public partial class VibrationImplementation : IVibration
{
    public void Vibrate(TimeSpan duration) =>
        throw new FeatureNotSupportedException("This device has no vibration motor.");
}

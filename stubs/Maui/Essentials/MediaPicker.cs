// Stand-in for Microsoft.Maui.Essentials: MediaPicker / IMediaPicker (Microsoft.Maui.Media).
// The host has no camera to capture photos or video with; a test may set IsCaptureSupported.
namespace Microsoft.Maui.Media;

public partial interface IMediaPicker
{
    bool IsCaptureSupported { get; }
}

public static partial class MediaPicker
{
    private static IMediaPicker _default;

    public static IMediaPicker Default
    {
        get => _default ??= new MediaPickerImplementation();
        set => _default = value;
    }
}

public partial class MediaPickerImplementation : IMediaPicker
{
    public bool IsCaptureSupported { get; set; }
}

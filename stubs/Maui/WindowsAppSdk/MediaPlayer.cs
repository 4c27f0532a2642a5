// Stand-in for WinRT: Windows.Media.Playback.MediaPlayer. It can be made (the Windows media feature is present)
// and disposed; nothing is played.
namespace Windows.Media.Playback;

public sealed partial class MediaPlayer : IDisposable
{
    public void Dispose() { }
}

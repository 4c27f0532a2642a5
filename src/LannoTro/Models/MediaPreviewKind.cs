/*
 * Four preview kinds with fixed values 0 to 3: image, video, audio or metadata.
 */
namespace LannoTro.Models;

public enum MediaPreviewKind
{
    Image = 0,
    Video = 1,
    Audio = 2,
    Metadata = 3,
}

using CommunityToolkit.Mvvm.ComponentModel;
using ObleVex.Core.Helpers;
using ObleVex.Core.Models.Requests;

namespace ObleVex.Core.Models;

/// <summary>
/// A local file selected for upload, with its analysis results and its upload state.
/// </summary>
public partial class UploadFileItem : ObservableObject
{
    /// <summary> The local file. </summary>
    public FileInfo? FileInfo { get; set; }

    /// <summary> Name of the file. </summary>
    public string FileName => FileInfo?.Name ?? string.Empty;

    /// <summary> Size of the file in bytes. </summary>
    public long FileSizeBytes => FileInfo?.Length ?? 0;

    /// <summary> Size of the file formatted for display. </summary>
    public string FileSizeDisplay => ByteSizeFormatter.Format(FileSizeBytes);

    /// <summary> Current step: Pending, Hashing, Verifying, Duplicate, ExtractingMetadata, GeneratingPreviews, ReadyToUpload, Uploading, Canceled or Error. </summary>
    [ObservableProperty]
    public partial string UploadStep { get; set; } = "Pending";

    /// <summary> Resource key (or text) of the last error. </summary>
    [ObservableProperty]
    public partial string? ErrorMessage { get; set; }

    /// <summary> Upload progress, from 0 to 100. </summary>
    [ObservableProperty]
    public partial double Progress { get; set; }

    /// <summary> True while the file is being sent. </summary>
    [ObservableProperty]
    public partial bool IsUploading { get; set; }

    /// <summary> True when the file failed a step. </summary>
    public bool HasError => UploadStep == "Error";

    /// <summary> True when the file can still be analysed and sent. </summary>
    public bool IsValid => FileInfo != null && !HasError;

    /// <summary> Checksum of the file content. </summary>
    public string? Checksum { get; set; }

    /// <summary> Metadata extracted from the file. </summary>
    public FileMetadata? Metadata { get; set; }

    /// <summary> Tiny thumbnail for list rows. </summary>
    public Thumbnail? TinyThumbnail { get; set; }

    /// <summary> Full screen preview. </summary>
    public Thumbnail? FullScreenPreview { get; set; }

    /// <summary> Cancels the analysis and the upload of the file. </summary>
    public CancellationTokenSource? Cts { get; set; }

    /// <summary>
    /// Stops the running analysis or upload of the file.
    /// </summary>
    public void CancelUpload()
    {
        // Cts may already be disposed when the user cancels an item whose analysis or upload has
        // finished. The ObjectDisposedException is swallowed, so cancelling a finished item does
        // nothing.
        try
        {
            // A null Cts means no cancellable work was started, so the call does nothing.
            Cts?.Cancel();
        }
        catch (ObjectDisposedException)
        {
        }
    }
}

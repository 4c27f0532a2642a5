using CommunityToolkit.Mvvm.ComponentModel;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers;

namespace ObleVex.Core.Models;

/// <summary>
/// A vault content found by a search, as shown in the result lists, with its download state.
/// </summary>
public partial class SearchResultItem : ObservableObject
{
    /// <summary> Server identifier of the content. </summary>
    public string UuidContent { get; set; } = string.Empty;

    /// <summary> Original file name. </summary>
    public string FileName { get; set; } = string.Empty;

    /// <summary> File extension (lower case, no dot). </summary>
    public string Extension { get; set; } = string.Empty;

    /// <summary> Broad family of the content. </summary>
    public FileTypeGroup Category { get; set; }

    /// <summary> File size in bytes. </summary>
    public long FileSize { get; set; }

    /// <summary> File size formatted for display. </summary>
    public string FileSizeDisplay => ByteSizeFormatter.Format(FileSize);

    /// <summary> Date the content was stored in the vault. </summary>
    public DateTime UploadDate { get; set; }

    /// <summary> Relevance score given by the search. </summary>
    public int Score { get; set; }

    /// <summary> Metadata of the file, as JSON. </summary>
    public string Metadata { get; set; } = string.Empty;

    /// <summary> MIME type of the file. </summary>
    public string Mime { get; set; } = string.Empty;

    /// <summary> Whether the content matches the search. </summary>
    public bool Match { get; set; }

    /// <summary> Length of the media in seconds, when the content is audio or video. </summary>
    public int? Duration { get; set; }

    /// <summary> Kind of preview the server keeps for the content. </summary>
    public byte? PreviewType { get; set; }

    /// <summary> Width of the tiny thumbnail (pixels). </summary>
    public int TinyWidth { get; set; }

    /// <summary> Height of the tiny thumbnail (pixels). </summary>
    public int TinyHeight { get; set; }

    /// <summary> Encoded tiny thumbnail. </summary>
    public byte[]? TinyData { get; set; }

    /// <summary> True when the content is a picture. </summary>
    public bool IsImage => Category == FileTypeGroup.Image;

    /// <summary> True when the content is a video. </summary>
    public bool IsVideo => Category == FileTypeGroup.Multimedia && Mime.StartsWith("video/", StringComparison.OrdinalIgnoreCase);

    /// <summary> True when the content is an audio recording. </summary>
    public bool IsAudio => Category == FileTypeGroup.Multimedia && Mime.StartsWith("audio/", StringComparison.OrdinalIgnoreCase);

    /// <summary> True while the content is being downloaded. </summary>
    [ObservableProperty]
    public partial bool IsDownloading { get; set; }

    /// <summary> Download progress, from 0 to 1. </summary>
    [ObservableProperty]
    public partial double DownloadProgress { get; set; }

    /// <summary> Cancels the running download. </summary>
    public CancellationTokenSource? Cts { get; set; }
}

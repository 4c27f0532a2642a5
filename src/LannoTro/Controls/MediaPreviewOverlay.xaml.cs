/*
 * Shows one preview at a time in an overlay: a loading spinner, an image, a video or audio player,
 * or a metadata panel. Each show or hide call first clears every content area through
 * HideAllContent, then turns on at most one area. It reports through AllowsLandscapeChanged
 * whether the current content permits landscape. Video and audio bytes go to a cache file that the
 * player reads, and the next show or hide deletes that file.
 */
using LannoTro.Models;

namespace LannoTro.Controls;

public partial class MediaPreviewOverlay : ContentView
{
    /// <summary>
    /// Path of the one cache file behind the media player, or null when there is none. Only one
    /// path is tracked, so cleanup must run before a new path is assigned.
    /// </summary>
    private string? _tempFilePath;

    public bool AllowsLandscape { get; private set; }

    public event EventHandler? AllowsLandscapeChanged;

    /// <summary>
    /// Raises the event only when the value actually changes, so repeated calls with the same value
    /// stay silent.
    /// </summary>
    private void SetAllowsLandscape( bool value )
    {
        if ( AllowsLandscape == value )
            return;

        AllowsLandscape = value;
        AllowsLandscapeChanged?.Invoke( this, EventArgs.Empty );
    }

    public MediaPreviewOverlay()
    {
        InitializeComponent();
    }

    public void ShowLoading()
    {
        HideAllContent();
        LoadingIndicator.IsRunning = true;
        LoadingIndicator.IsVisible = true;
        IsVisible = true;
        SetAllowsLandscape( false );
    }

    /// <summary>
    /// Landscape becomes true only for an image or a video with non-empty bytes. Audio, metadata,
    /// empty data or a failed write leave it false. The overlay turns visible regardless, so an
    /// image with empty data shows an empty overlay.
    /// </summary>
    public void ShowContent( MediaPreviewContent content )
    {
        HideAllContent();

        var allowsLandscape = false;

        switch ( content.Kind )
        {
            case MediaPreviewKind.Image:
                if ( content.MediaData is { Length: > 0 } )
                {
                    // Each call of the factory opens a new stream over the same bytes.
                    ImageContent.Source = ImageSource.FromStream( () => new MemoryStream( content.MediaData! ) );
                    ImageContent.IsVisible = true;
                    allowsLandscape = true;
                }
                break;

            case MediaPreviewKind.Video:
            case MediaPreviewKind.Audio:
                if ( content.MediaData is { Length: > 0 } )
                {
                    CleanupTempFile();
                    // If the write throws, _tempFilePath is already set, so the next cleanup still
                    // deletes any partial file.
                    try
                    {
                        var prefix = content.Kind == MediaPreviewKind.Video ? "vpreview" : "apreview";
                        // The GUID makes each name unique, for example vpreview_<guid>_clip.mp4.
                        // The file name comes last so its extension is kept.
                        _tempFilePath = Path.Combine( FileSystem.CacheDirectory, $"{prefix}_{Guid.NewGuid()}_{content.FileName}" );
                        File.WriteAllBytes( _tempFilePath, content.MediaData );

                        MediaContent.Source = CommunityToolkit.Maui.Views.MediaSource.FromFile( _tempFilePath );
                        MediaContent.IsVisible = true;
                        allowsLandscape = content.Kind == MediaPreviewKind.Video;
                    }
                    catch
                    {
                        // Ignore playback failures
                    }
                }
                break;

            case MediaPreviewKind.Metadata:
                MetadataFileNameLabel.Text = content.FileName;

                if ( content.Result is not null )
                {
                    MetadataSizeLabel.Text = content.Result.FileSizeDisplay;
                    MetadataDateLabel.Text = content.Result.UploadDate.ToString( "d", System.Globalization.CultureInfo.CurrentCulture );
                }
                else
                {
                    MetadataSizeLabel.Text = string.Empty;
                    MetadataDateLabel.Text = string.Empty;
                }

                BindableLayout.SetItemsSource( MetadataItemsList, content.MetadataItems );
                // Exactly one of the item list and the empty label is shown, chosen by whether any
                // items exist.
                MetadataItemsList.IsVisible = content.MetadataItems.Count > 0;
                MetadataEmptyLabel.IsVisible = content.MetadataItems.Count == 0;
                MetadataContent.IsVisible = true;
                break;
        }

        IsVisible = true;
        SetAllowsLandscape( allowsLandscape );
    }

    public void Hide()
    {
        HideAllContent();
        IsVisible = false;
        SetAllowsLandscape( false );
    }

    private void HideAllContent()
    {
        LoadingIndicator.IsRunning = false;
        LoadingIndicator.IsVisible = false;

        ImageContent.IsVisible = false;
        ImageContent.Source = null;

        // Playback stops before the source is cleared and the file it reads is deleted.
        MediaContent.Stop();
        MediaContent.IsVisible = false;
        MediaContent.Source = null;
        CleanupTempFile();

        MetadataContent.IsVisible = false;
        BindableLayout.SetItemsSource( MetadataItemsList, null );
    }

    private void CleanupTempFile()
    {
        try
        {
            if ( !string.IsNullOrEmpty( _tempFilePath ) && File.Exists( _tempFilePath ) )
            {
                File.Delete( _tempFilePath );
            }
        }
        catch
        {
            // Ignore cleanup failures
        }
        finally
        {
            // The path is cleared in finally, so a failed delete drops the path and the file stays
            // on disk.
            _tempFilePath = null;
        }
    }

    private void OnCloseTapped( object? sender, TappedEventArgs e )
    {
        Hide();
    }

    /// <summary>
    /// A tap on the background closes the overlay the same way the close button does.
    /// </summary>
    private void OnBackgroundTapped( object? sender, TappedEventArgs e )
    {
        Hide();
    }
}

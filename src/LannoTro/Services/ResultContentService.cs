/*
 * Drives the actions a user can take on one search result: loading an image, media or metadata
 * preview, reading and saving tags, downloading the file and deleting it. It also maps server
 * content records into result items. Every server call sends the session's UniqueId as Keyauth and
 * first passes the response to the shared error handler, which signals technical errors itself.
 * The code here adds its own snackbar only for non-OK return codes, missing data or exceptions. A
 * download opens the server stream on the calling path, then copies it to disk on a background
 * task that reports progress and completion back on the main thread.
 */
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Languages;
using ObleVex.Core.Models;
using ObleVex.Core.Models.Responses;
using ObleVex.Core.Models.Requests;
using ObleVex.Core.Services;
using LannoTro.Models;

namespace LannoTro.Services;

public class ResultContentService : IResultContentService
{
    private const string LogCtx = "ResultContentService";

    private readonly IContentInfoService _contentInfoService;
    private readonly ISessionService _sessionService;
    private readonly IAlertService _alertService;
    private readonly IMetadataService _metadataService;
    private readonly IContentTransferService _contentTransferService;
    private readonly IDownloadFileWriter _downloadFileWriter;
    private readonly ITransferActivityService _transferActivityService;
    /// <summary>
    /// The shared handler returns true when a response is null or a technical error, after showing
    /// its own snackbar or logging out. Callers therefore return at once on true and do not stack a
    /// second message.
    /// </summary>
    private readonly IServiceErrorHandler _errorHandler;

    public ResultContentService(
        IContentInfoService contentInfoService,
        ISessionService sessionService,
        IAlertService alertService,
        IMetadataService metadataService,
        IContentTransferService contentTransferService,
        IDownloadFileWriter downloadFileWriter,
        ITransferActivityService transferActivityService,
        IServiceErrorHandler errorHandler)
    {
        _contentInfoService = contentInfoService;
        _sessionService = sessionService;
        _alertService = alertService;
        _metadataService = metadataService;
        _contentTransferService = contentTransferService;
        _downloadFileWriter = downloadFileWriter;
        _transferActivityService = transferActivityService;
        _errorHandler = errorHandler;
    }

    // ==================== Preview ====================

    public async Task<MediaPreviewContent?> LoadPreviewAsync(SearchResultItem item)
    {
        // Images use the plain preview call, while video and audio use the media call. Any other
        // item falls through to a metadata-only preview with no server request.
        if (item.IsImage)
        {
            try
            {
                var result = await _contentInfoService.GetPreviewAsync(new PreviewRequest
                {
                    Keyauth = _sessionService.UniqueId,
                    IdContent = item.UuidContent
                });

                // True means the handler has already told the user, unless the request was
                // canceled or the same error was shown less than three seconds ago. Either way
                // this method stays silent and returns null.
                if (await _errorHandler.HandleTechnicalErrorAsync(result))
                {
                    return null;
                }

                // A non-OK code, a null Data or a zero-length image skips the return. It reaches
                // the same snackbar below as a thrown exception does, so the user sees a single
                // "not available" message for every failure kind.
                if (result.RetCode == ReturnCode.OPERATION_OK)
                {
                    var imageData = result.Data?.ImageData;
                    if (imageData != null && imageData.Length > 0)
                    {
                        return new MediaPreviewContent
                        {
                            Kind = MediaPreviewKind.Image,
                            FileName = item.FileName,
                            MediaData = result.Data!.ImageData
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Log(LogLevel.Error, LogCategory.Content, LogCtx, $"Error loading image preview: {ex.Message}");
            }

            await _alertService.ShowErrorSnackbar(Language.UI_PreviewNotAvailable);
            return null;
        }

        if (item.IsVideo || item.IsAudio)
        {
            try
            {
                var result = await _contentInfoService.GetMediaPreviewAsync(new PreviewRequest
                {
                    Keyauth = _sessionService.UniqueId,
                    IdContent = item.UuidContent
                });

                // Same contract as the image branch. A handled technical error returns null with
                // no extra snackbar.
                if (await _errorHandler.HandleTechnicalErrorAsync(result))
                {
                    return null;
                }

                if (result.RetCode == ReturnCode.OPERATION_OK)
                {
                    var mediaData = result.Data?.MediaData;
                    if (mediaData != null && mediaData.Length > 0)
                    {
                        // PreviewDuration is formatted with up to two decimals. For example, 12.5
                        // becomes "12.5 s", 10 becomes "10 s" and 3.456 becomes "3.46 s".
                        return new MediaPreviewContent
                        {
                            Kind = item.IsVideo ? MediaPreviewKind.Video : MediaPreviewKind.Audio,
                            FileName = item.FileName,
                            MediaData = result.Data!.MediaData,
                            DurationDisplay = $"{Language.UI_PreviewDuration}: {result.Data.PreviewDuration:0.##} s"
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Log(LogLevel.Error, LogCategory.Content, LogCtx, $"Error loading media preview: {ex.Message}");
            }

            await _alertService.ShowErrorSnackbar(Language.UI_MultimediaPreviewNotAvailable);
            return null;
        }

        // This result carries no MetadataItems. BuildMetadataPreview is the method that parses the
        // item's Metadata string into display rows.
        return new MediaPreviewContent
        {
            Kind = MediaPreviewKind.Metadata,
            FileName = item.FileName,
            Result = item
        };
    }

    public MediaPreviewContent BuildMetadataPreview(SearchResultItem item)
    {
        var metadataItems = new List<MetadataItem>();

        // A null or blank metadata string leaves the list empty, so the preview is still returned,
        // just with no rows.
        if (!string.IsNullOrWhiteSpace(item.Metadata))
        {
            var metadataObj = _metadataService.ParseMetadata(item.Metadata);
            metadataItems = BuildMetadataDisplayList(metadataObj);
        }

        return new MediaPreviewContent
        {
            Kind = MediaPreviewKind.Metadata,
            FileName = item.FileName,
            Result = item,
            MetadataItems = metadataItems
        };
    }

    private static List<MetadataItem> BuildMetadataDisplayList(FileMetadata fileMetadata)
    {
        // Keeps only the text after the last underscore, then inserts a space at each
        // lowercase-to-uppercase boundary. For example, "Exif_ImageWidth" becomes "ImageWidth" and
        // then "Image Width".
        static string CleanMetadataKey(string key)
        {
            if (key.Contains('_'))
            {
                key = key.Split('_').Last();
            }

            return System.Text.RegularExpressions.Regex.Replace(key, "([a-z])([A-Z])", "$1 $2");
        }

        static string FormatSize(long bytes)
        {
            string[] sizes = ["B", "KB", "MB", "GB", "TB"];
            double len = bytes;
            int order = 0;
            // Divides by 1024 until the value is under 1024 or the unit reaches TB. For example,
            // 1536 gives order 1 and 1.5, shown as "1.5 KB". Values below 1024 keep the "B" unit.
            while (len >= 1024 && order < sizes.Length - 1) { order++; len /= 1024; }
            return $"{len:0.##} {sizes[order]}";
        }

        // The excluded keys are matched as case-insensitive substrings of the trimmed key, so any
        // key that merely contains one of these words is dropped too.
        string[] keysToExclude = ["filename", "extension", "size"];

        var resourceManager = new System.Resources.ResourceManager(typeof(Language));

        return fileMetadata.ExtendedMetadata
            .Where(kvp =>
            {
                // Entries with a null value, or a value whose text is empty or whitespace, are
                // also removed before display.
                var keyLower = kvp.Key.ToLower().Trim();
                return !keysToExclude.Any(excluded => keyLower.Contains(excluded))
                       && kvp.Value != null
                       && !string.IsNullOrWhiteSpace(kvp.Value.ToString());
            })
            .Select(kvp =>
            {
                var originalKey = kvp.Key.Trim();
                var keyLower = originalKey.ToLower();
                // The localization key strips every non-alphanumeric character from the lowercased
                // key. For example, "Image_Width" becomes "imagewidth", which is looked up as
                // "Metadata_imagewidth".
                var normalizedKey = System.Text.RegularExpressions.Regex.Replace(keyLower, "[^a-zA-Z0-9]", "");
                var localizationKey = $"Metadata_{normalizedKey}";

                string header;
                try
                {
                    var translated = resourceManager.GetString(localizationKey, System.Globalization.CultureInfo.CurrentUICulture);
                    // GetString returns null for a missing resource. In that case the cleaned raw
                    // key becomes the header, so untranslated keys still get a readable label.
                    header = !string.IsNullOrEmpty(translated) ? translated : CleanMetadataKey(originalKey);
                }
                catch
                {
                    // If the resource lookup throws, the same fallback applies, so one bad key
                    // cannot break the whole list.
                    header = CleanMetadataKey(originalKey);
                }

                string displayValue;

                // Only these keys are treated as byte counts and formatted with FormatSize. If the
                // value is not a whole number, its raw text is shown instead.
                if (keyLower.Contains("uncompressed") || keyLower == "original_size")
                {
                    displayValue = long.TryParse(kvp.Value.ToString(), out var bytes)
                        ? FormatSize(bytes)
                        : kvp.Value.ToString() ?? "-";
                }
                else
                {
                    displayValue = kvp.Value.ToString() ?? "-";
                }

                return new MetadataItem { Key = header, Value = displayValue };
            })
            .ToList();
    }

    // ==================== Tags ====================

    public async Task<TagsEditorContent?> LoadTagsPreviewAsync(SearchResultItem item)
    {
        try
        {
            var result = await _contentInfoService.GetContentTagsAsync(new ContentTagsRequest
            {
                Keyauth = _sessionService.UniqueId,
                UuidContent = item.UuidContent
            });

            if (await _errorHandler.HandleTechnicalErrorAsync(result))
            {
                return null;
            }

            // A null tag list is treated like a failed return code. Both show the generic server
            // error and return null.
            if (result.RetCode != ReturnCode.OPERATION_OK || result.Data == null)
            {
                await _alertService.ShowErrorSnackbar(Language.UI_ErrorServerText);
                return null;
            }

            // Tags are split by their IsAutomatic flag. Null words become empty strings and are
            // then dropped together with blank ones, so neither list contains empty entries.
            var automaticTags = result.Data
                .Where(t => t.IsAutomatic)
                .Select(t => t.Word ?? string.Empty)
                .Where(w => !string.IsNullOrWhiteSpace(w))
                .ToList();

            var userTags = result.Data
                .Where(t => !t.IsAutomatic)
                .Select(t => t.Word ?? string.Empty)
                .Where(w => !string.IsNullOrWhiteSpace(w))
                .ToList();

            return new TagsEditorContent
            {
                FileName = item.FileName,
                UuidContent = item.UuidContent,
                AutomaticTags = automaticTags,
                UserTags = userTags,
                SaveAsync = editedTags => SaveTagsAsync(item.UuidContent, editedTags)
            };
        }
        catch (Exception ex)
        {
            Tracer.Log(LogLevel.Error, LogCategory.Content, LogCtx, $"Error loading content tags: {ex.Message}");
            await _alertService.ShowErrorSnackbar(Language.UI_ErrorServerText);
            return null;
        }
    }

    private async Task<bool> SaveTagsAsync(string uuidContent, List<string> userTags)
    {
        try
        {
            var result = await _contentInfoService.UpdateContentTagsAsync(new UpdateContentTagsRequest
            {
                Keyauth = _sessionService.UniqueId,
                UuidContent = uuidContent,
                Tags = string.Join(' ', userTags)
            });

            if (await _errorHandler.HandleTechnicalErrorAsync(result))
            {
                return false;
            }

            // A success snackbar is shown here, so the editor only needs the returned bool to
            // decide whether to close or stay open.
            if (result.RetCode == ReturnCode.OPERATION_OK)
            {
                await _alertService.ShowSuccessSnackbar(Language.SUCCESS_TAGS_UPDATED);
                return true;
            }

            Tracer.Log(LogLevel.Warning, LogCategory.Content, LogCtx,
                $"Tag update failed: {result.RetCodeConstant}");
            await _alertService.ShowErrorSnackbar(Language.ERROR_TAGS_UPDATE);
            return false;
        }
        catch (Exception ex)
        {
            Tracer.Log(LogLevel.Error, LogCategory.Content, LogCtx, $"Error updating content tags: {ex.Message}");
            await _alertService.ShowErrorSnackbar(Language.ERROR_TAGS_UPDATE);
            return false;
        }
    }

    // ==================== Download ====================

    public async Task DownloadAsync(SearchResultItem item)
    {
        // The flag is set before any awaited server work. A second tap on an item that is already
        // downloading therefore returns without starting a parallel transfer.
        if (item.IsDownloading)
        {
            return;
        }

        var platform = Microsoft.Maui.Devices.DeviceInfo.Current.Platform;

        // Solo Android necesita permiso manual
        if (platform == Microsoft.Maui.Devices.DevicePlatform.Android)
        {
            // The status is checked first and the permission is requested only when it is not
            // granted. A refusal ends the download before any item state is changed.
            var status = await Microsoft.Maui.ApplicationModel.Permissions.CheckStatusAsync<Microsoft.Maui.ApplicationModel.Permissions.StorageWrite>();
            if (status != Microsoft.Maui.ApplicationModel.PermissionStatus.Granted)
            {
                status = await Microsoft.Maui.ApplicationModel.Permissions.RequestAsync<Microsoft.Maui.ApplicationModel.Permissions.StorageWrite>();
                if (status != Microsoft.Maui.ApplicationModel.PermissionStatus.Granted)
                {
                    await _alertService.ShowErrorSnackbar(Language.ERROR_WRITE_PERMISSION_DENIED);
                    return;
                }
            }
        }

        // Resetting progress to 0 and creating a new CancellationTokenSource gives the view a
        // fresh state and a token it can cancel for this download.
        item.IsDownloading = true;
        item.DownloadProgress = 0;
        item.Cts = new CancellationTokenSource();

        var request = new ObleVex.Core.Models.Requests.DownloadRequest
        {
            Keyauth = _sessionService.UniqueId,
            BlobName = item.UuidContent,
            MimeType = item.Mime,
            OriginalFileName = item.FileName
        };

        try
        {
            // 1. Abrir stream del servidor
            var downloadResult = await _contentTransferService.DownloadContentAsync(request);
            var fileStream = downloadResult.FileStream;

            // A null stream means the download could not be opened. The generic server error is
            // shown only when the error handler did not already report a technical error, so the
            // user gets exactly one message.
            if (fileStream == null)
            {
                item.IsDownloading = false;
                if (!await _errorHandler.HandleTechnicalErrorAsync(downloadResult))
                {
                    await _alertService.ShowErrorSnackbar(Language.UI_ErrorServerText);
                }
                return;
            }

            var token = item.Cts.Token;

            // BeginTransfer is called only after a stream exists. It is paired with EndTransfer in
            // the background task's finally block, which runs on success, cancellation and failure
            // alike.
            _transferActivityService.BeginTransfer();

            // 2. Copiar en segundo plano
            _ = Task.Run(async () =>
            {
                try
                {
                    // The using block disposes the server stream however SaveAsync ends.
                    using (fileStream)
                    {
                        // Progress is computed as read divided by total and applied on the main
                        // thread. For example, 512 of 2048 bytes gives 0.25. When the total is
                        // unknown or zero, progress stays at 0.
                        var success = await _downloadFileWriter.SaveAsync(
                            item.FileName,
                            fileStream,
                            item.FileSize,
                            (read, total) => MainThread.BeginInvokeOnMainThread(() =>
                                item.DownloadProgress = total > 0 ? (double)read / total : 0),
                            token);

                        // A false result from the writer produces no snackbar, only the state
                        // reset in the finally block.
                        if (success)
                        {
                            MainThread.BeginInvokeOnMainThread(async () =>
                                await _alertService.ShowSuccessSnackbar(
                                    $"{Language.SUCCESS_DOWNLOAD_COMPLETE}: {item.FileName}"));
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    Tracer.Log(LogLevel.Info, LogCategory.Transfer, LogCtx, $"Download canceled: {item.FileName}");
                }
                catch (Exception ex)
                {
                    Tracer.Log(LogLevel.Error, LogCategory.Content, LogCtx, $"Download save error: {ex.Message}");
                    MainThread.BeginInvokeOnMainThread(async () =>
                        await _alertService.ShowErrorSnackbar(Language.ERROR_DOWNLOAD_SAVE));
                }
                finally
                {
                    _transferActivityService.EndTransfer();

                    // The flag is cleared on the main thread, so the next download can start only
                    // after this background task has fully ended.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        item.IsDownloading = false;
                    });
                }
            });
        }
        catch (Exception ex)
        {
            item.IsDownloading = false;
            Tracer.Log(LogLevel.Error, LogCategory.Content, LogCtx, $"Download start error: {ex.Message}");
            await _alertService.ShowErrorSnackbar(Language.ERROR_DOWNLOAD_START);
        }
    }

    /// <summary>
    /// Null text fields become empty strings and missing tiny dimensions become 0, so later code
    /// can read them without null checks. Match is always set to true.
    /// </summary>
    public SearchResultItem MapToSearchResultItem(ContentInfo info)
        => new()
        {
            UuidContent = info.IdContent ?? string.Empty,
            FileName = info.Name ?? string.Empty,
            Extension = info.Extension ?? string.Empty,
            Category = MapToCategory(info.Category ?? string.Empty),
            FileSize = info.Length,
            UploadDate = info.UploadDate,
            Score = info.Score,
            Metadata = info.Metadata ?? string.Empty,
            Mime = info.Mime ?? string.Empty,
            Match = true,
            Duration = info.Duration,
            PreviewType = info.PreviewType,
            TinyWidth = info.TinyWidth ?? 0,
            TinyHeight = info.TinyHeight ?? 0,
            TinyData = info.TinyData
        };

    /// <summary>
    /// The match is exact and case-sensitive. For example, "image" or an empty category maps to
    /// Undetermined.
    /// </summary>
    public FileTypeGroup MapToCategory(string category) => category switch
    {
        "Document" => FileTypeGroup.Document,
        "Image" => FileTypeGroup.Image,
        "Multimedia" => FileTypeGroup.Multimedia,
        _ => FileTypeGroup.Undetermined
    };

    // ==================== Delete ====================

    public async Task<bool> DeleteContentAsync(SearchResultItem item)
    {
        try
        {
            var result = await _contentInfoService.DeleteContentAsync(new DeleteContentRequest
            {
                Keyauth = _sessionService.UniqueId,
                UuidContent = item.UuidContent
            });

            // Same pattern as saving tags: a handled technical error returns false with no extra
            // message. A non-OK code is logged with its constant and shown as a delete error.
            if (await _errorHandler.HandleTechnicalErrorAsync(result))
            {
                return false;
            }

            if (result.RetCode == ReturnCode.OPERATION_OK)
            {
                await _alertService.ShowSuccessSnackbar(Language.SUCCESS_CONTENT_DELETED);
                return true;
            }

            Tracer.Log(LogLevel.Warning, LogCategory.Content, LogCtx,
                $"Content delete failed: {result.RetCodeConstant}");
            await _alertService.ShowErrorSnackbar(Language.ERROR_CONTENT_DELETE);
            return false;
        }
        catch (Exception ex)
        {
            Tracer.Log(LogLevel.Error, LogCategory.Content, LogCtx, $"Error deleting content: {ex.Message}");
            await _alertService.ShowErrorSnackbar(Language.ERROR_CONTENT_DELETE);
            return false;
        }
    }
}

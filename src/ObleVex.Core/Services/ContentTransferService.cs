/*
 * Sends files to, and fetches files from, the content endpoints over the named "UploadClient" HTTP
 * client. UploadFileAsync builds a multipart body from tags, optional metadata, two optional image
 * parts and the file stream. It then hands that body, with a keyauth header, to the shared
 * multipart helper of BaseHttpClient. DownloadContentAsync does not use the shared helpers: it
 * checks connectivity itself, posts JSON, and on success returns the open response stream to the
 * caller without reading it. Download failures come back as result objects, while upload's local
 * steps, such as opening the file, run outside any catch in this class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Extensions;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Models;
using ObleVex.Core.Models.Requests;
using ObleVex.Core.Models.Responses;

namespace ObleVex.Core.Services
{
    /// <summary>
    /// Gets the HTTP client, the connectivity provider and the send and error helpers from
    /// BaseHttpClient, and keeps its own reference to the provider because the download path tests
    /// it directly.
    /// </summary>
    public class ContentTransferService : BaseHttpClient, IContentTransferService
    {
        /// <summary>
        /// Type name, used as the context tag on every Tracer entry from this service.
        /// </summary>
        private readonly string _logContext;
        private readonly IConnectivityProvider _connectivityProvider;

        /// <summary>
        /// Both dependencies also go to the base constructor, together with the client name
        /// "UploadClient".
        /// </summary>
        public ContentTransferService(IHttpClientFactory httpClientFactory, IConnectivityProvider connectivityProvider)
            : base(httpClientFactory, connectivityProvider, "UploadClient")
        {
            _logContext = GetType().Name;
            _connectivityProvider = connectivityProvider;
            Tracer.Log(LogLevel.Debug, LogCategory.Service, _logContext, "ContentTransferService initialized with UploadClient.");
        }

        /// <summary>
        /// Returns RetCode -1 with ERROR_CLIENT_NO_FILE, before touching the disk, when no FileInfo
        /// is set; otherwise the result comes from SendMultipartRequestAsync. Exceptions from
        /// opening the file or from building part headers are raised before that call and are not
        /// caught in this method.
        /// </summary>
        public async Task<ServiceOperationResult> UploadFileAsync(string keyauth, string tags, UploadFileItem item, Action<long, long>? progressCallback, CancellationToken cancellationToken = default)
        {
            if (item.FileInfo == null)
                return new ServiceOperationResult { RetCode = -1, RetCodeConstant = "ERROR_CLIENT_NO_FILE", Message = "No file selected." };

            // The file stream and the multipart content are disposed when the method exits, which
            // is after the awaited send. Awaiting the return keeps them open for the whole
            // transfer; returning the task without awaiting would dispose them mid-upload.
            using var fileStream = item.FileInfo.OpenRead();
            using var content = new MultipartFormDataContent();

            // A null tags value becomes an empty string, so the "tags" part is present in every
            // request.
            content.Add(new StringContent(tags ?? string.Empty, Encoding.UTF8), "tags");

            // 1. Primary Metadata (Strongly Typed)
            if (item.Metadata != null)
            {
                // Serialized with default System.Text.Json options, so member names go out exactly
                // as declared on the metadata type.
                string jsonString = JsonSerializer.Serialize(item.Metadata);
                content.Add(new StringContent(jsonString, Encoding.UTF8, "application/json"), "metadata");
            }

            // 2. Tiny Display Thumbnail Part (Optional)
            if (item.TinyThumbnail?.ThumbnailData != null)
            {
                var tinyThumbContent = new ByteArrayContent(item.TinyThumbnail.ThumbnailData);
                // MediaTypeHeaderValue throws on a null, empty or malformed MimeType, so a
                // thumbnail that has bytes but no valid type makes this method throw.
                tinyThumbContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(item.TinyThumbnail.MimeType);
                // Dimensions travel as per-part headers X-Width and X-Height, formatted with
                // ToString.
                tinyThumbContent.Headers.Add("X-Width", item.TinyThumbnail.Width.ToString());
                tinyThumbContent.Headers.Add("X-Height", item.TinyThumbnail.Height.ToString());
                content.Add(tinyThumbContent, "tinyThumb");
            }

            // 3. Fullscreen Layout Preview Part (Optional)
            if (item.FullScreenPreview?.ThumbnailData != null)
            {
                // Built the same way as the tiny part; only the source object and the part name
                // "fullThumb" differ.
                var fullThumbContent = new ByteArrayContent(item.FullScreenPreview.ThumbnailData);
                fullThumbContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(item.FullScreenPreview.MimeType);
                fullThumbContent.Headers.Add("X-Width", item.FullScreenPreview.Width.ToString());
                fullThumbContent.Headers.Add("X-Height", item.FullScreenPreview.Height.ToString());
                content.Add(fullThumbContent, "fullThumb");
            }

            // 4. Raw File Stream Part (Progress Wrapper Integrated)
            var streamContentWrapper = new ProgressableStreamContent(fileStream,131072, progressCallback);
            // item.FileName, not the name on FileInfo, is sent as the part's file name.
            content.Add(streamContentWrapper, "file", item.FileName);

            // keyauth is sent as a request header rather than as a form part, and it is not
            // checked for null here.
            var headers = new Dictionary<string, string>
            {
                ["keyauth"] = keyauth
            };

            // Invokes shared multipart transport with explicit fail codes
            return await SendMultipartRequestAsync<ServiceOperationResult>(
                "Content/Upload",
                content,
                headers,
                cancellationToken,
                -1,
                -3
            );
        }
        /// <summary>
        /// Takes no cancellation token, so apart from the client's own timeout nothing here cuts a
        /// slow request short. On success the caller owns the returned FileStream and must dispose
        /// it; the HttpResponseMessage is not kept, so disposing that stream is the only cleanup
        /// left.
        /// </summary>
        public async Task<DownloadContentResult> DownloadContentAsync(DownloadRequest request)
        {
            // Used only as a prefix in log messages; the request itself targets the relative path
            // "Content/Download".
            string methodName = "POST:Content/Download";

            // Checked before any request is built, so an offline device gets NoInternet with
            // RetCode -1 and no HTTP attempt is made.
            if (!_connectivityProvider.IsConnected)
            {
                Tracer.Log(LogLevel.Warning, LogCategory.Service, _logContext, $"{methodName} - Aborted: Network unavailable.");
                return Error<DownloadContentResult>(ServiceErrorKind.NoInternet, -1, "ERROR_NO_INTERNET", "No internet connection available.");
            }

            try
            {
                // A null media type makes JsonContent default to application/json, and null
                // options mean JsonContent's default web serializer settings.
                var content = JsonContent.Create(request, mediaType: null, options: null);

                var httpRequest = new HttpRequestMessage(HttpMethod.Post, "Content/Download")
                {
                    Content = content
                };

                // Use ResponseHeadersRead so we can open the pipeline without loading the full file into RAM
                HttpResponseMessage response = await HttpClientInstance.SendAsync(httpRequest, HttpCompletionOption.ResponseHeadersRead);

                // Success means a 2xx status. On this branch the response is not disposed, because
                // disposing it would also close the stream being returned.
                if (response.IsSuccessStatusCode)
                {
                    // Open the raw stream
                    var httpResponseStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);

                    // Extract raw filename from standard HTTP header
                    var actualFileName = response.Content.Headers.ContentDisposition?.FileNameStar
                                         ?? response.Content.Headers.ContentDisposition?.FileName
                                         ?? "downloaded_document";

                    // FileNameStar is preferred over FileName, with "downloaded_document" when
                    // neither is present. FileName can still carry its surrounding quotes, so
                    // every double quote is removed and whitespace is trimmed; for example,
                    // "\"report 1.pdf\" " becomes report 1.pdf.
                    actualFileName = actualFileName.Replace("\"", "").Trim();

                    Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, $"{methodName} - Stream pipeline opened for {actualFileName}");

                    // Returns OPERATION_OK with the live stream; nothing has been read from the
                    // body yet, so the caller reads the file as it arrives.
                    return new DownloadContentResult
                    {
                        RetCode = ReturnCode.OPERATION_OK,
                        FileStream = httpResponseStream,
                        FileName = actualFileName
                    };
                }
                else
                {
                    // The status is captured here, before the response is disposed on the
                    // following lines.
                    var statusCode = (int)response.StatusCode;
                    Tracer.Log(LogLevel.Error, LogCategory.Service, _logContext, $"{methodName} - HTTP Transmission Failure: {statusCode}");
                    // Disposed here because, on failure, no stream leaves this method.
                    response.Dispose();
                    // A 429 gets its own kind and the code -429. Every other failure, such as 404,
                    // goes through MapHttpStatus and reports the status itself (404) as RetCode,
                    // with ERROR_HTTP_GENERIC.
                    if (statusCode == 429)
                        return Error<DownloadContentResult>(ServiceErrorKind.RateLimited, -429, "RATE_LIMITED", "Too many requests.");
                    return Error<DownloadContentResult>(MapHttpStatus(statusCode), (short)statusCode, "ERROR_HTTP_GENERIC", $"HTTP Error: {statusCode}");
                }
            }
            catch (OperationCanceledException ex)
            {
                // HttpClient reports an elapsed Timeout as a TaskCanceledException, which this
                // catch takes because it derives from OperationCanceledException; this catch must
                // stay ahead of the general one.
                Tracer.Log(LogLevel.Warning, LogCategory.Service, _logContext, $"{methodName} - Timeout: {ex.Message}");
                return Error<DownloadContentResult>(ServiceErrorKind.Timeout, -2, "ERROR_TIMEOUT", ex.Message);
            }
            catch (HttpRequestException ex)
            {
                // Connection and protocol failures surface as HttpRequestException and map to
                // ServerUnreachable. All three catches return RetCode -2 and differ only in kind
                // and constant.
                Tracer.Log(LogLevel.Error, LogCategory.Service, _logContext, $"{methodName} - Server unreachable: {ex.Message}");
                return Error<DownloadContentResult>(ServiceErrorKind.ServerUnreachable, -2, "ERROR_SERVER_UNREACHABLE", ex.Message);
            }
            catch (Exception ex)
            {
                // Any other exception, including one from serializing the request, becomes
                // ClientError; its message is logged and returned, and the exception is not
                // rethrown.
                Tracer.Log(LogLevel.Critical, LogCategory.Service, _logContext, $"{methodName} - FATAL EXCEPTION: {ex.Message}");
                return Error<DownloadContentResult>(ServiceErrorKind.ClientError, -2, "ERROR_CLIENT_EXCEPTION", ex.Message);
            }
        }
    }
}

/*
 * Client for the vault's Content endpoints on the shared StandardApiClient. Each method logs a
 * start line and posts its request as JSON through SendPostRequestAsync, returning the typed
 * result. Every call passes -1 for a missing connection and -3 for failures before an HTTP status
 * arrives. HTTP error statuses carry their own codes. Only AssociateFileAsync accepts a
 * cancellation token, so the other calls cannot be stopped by their caller.
 */
using System.Net.Http;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Models.Requests;
using ObleVex.Core.Models.Responses;

namespace ObleVex.Core.Services;

public class ContentInfoService : BaseHttpClient, IContentInfoService
{
    private readonly string _logContext;

    public ContentInfoService(IHttpClientFactory httpClientFactory, IConnectivityProvider connectivityProvider)
        : base(httpClientFactory, connectivityProvider, "StandardApiClient")
    {
        _logContext = GetType().Name;
        Tracer.Log(LogLevel.Debug, LogCategory.Service, _logContext, "ContentInfoService initialized with shared Standard Client.");
    }

    public async Task<ServiceListResult<ContentInfo>> GetContentAsync(ContentRequest request)
    {
        Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "GetContentAsync START");
        // This endpoint answers a list, read as ServiceListResult<ContentInfo>, while the two
        // preview calls below read single-item results.
        return await SendPostRequestAsync<ContentRequest, ServiceListResult<ContentInfo>>("Content/GetContent", request, -1, -3);
    }

    public async Task<ServiceSingleResult<PreviewFull>> GetPreviewAsync(PreviewRequest request)
    {
        Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "GetPreviewAsync START");
        return await SendPostRequestAsync<PreviewRequest, ServiceSingleResult<PreviewFull>>("Content/GetPreview", request, -1, -3);
    }

    public async Task<ServiceSingleResult<MediaPreviewFull>> GetMediaPreviewAsync(PreviewRequest request)
    {
        Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "GetMediaPreviewAsync START");
        return await SendPostRequestAsync<PreviewRequest, ServiceSingleResult<MediaPreviewFull>>("Content/GetMediaPreview", request, -1, -3);
    }

    public async Task<ServiceOperationResult> AssociateFileAsync(string keyauth, string tags, string checksum, CancellationToken cancellationToken = default)
    {
        Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "AssociateFileAsync START");
        // An anonymous object is serialized, so the JSON property names come from these member
        // names under JsonContent's default serializer options.
        var request = new { Keyauth = keyauth, Tags = tags, Checksum = checksum };
        // The token reaches the HTTP send, so cancelling it during the call gives a Canceled
        // result with RetCode -3.
        return await SendPostRequestAsync<object, ServiceOperationResult>("Content/AssociateFile", request, -1, -3, cancellationToken);
    }

    public async Task<ServiceListResult<ContentTagInfo>> GetContentTagsAsync(ContentTagsRequest request)
    {
        Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "GetContentTagsAsync START");
        return await SendPostRequestAsync<ContentTagsRequest, ServiceListResult<ContentTagInfo>>("Content/GetContentTags", request, -1, -3);
    }

    public async Task<ServiceOperationResult> UpdateContentTagsAsync(UpdateContentTagsRequest request)
    {
        Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "UpdateContentTagsAsync START");
        return await SendPostRequestAsync<UpdateContentTagsRequest, ServiceOperationResult>("Content/UpdateContentTags", request, -1, -3);
    }

    public async Task<ServiceOperationResult> DeleteContentAsync(DeleteContentRequest request)
    {
        Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "DeleteContentAsync START");
        // Delete, like the tag update, returns only the plain operation result with no payload, so
        // callers judge the outcome by ErrorKind and RetCode.
        return await SendPostRequestAsync<DeleteContentRequest, ServiceOperationResult>("Content/DeleteContent", request, -1, -3);
    }
}

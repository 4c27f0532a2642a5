using System.Net;
using System.Net.Http.Headers;

namespace ObleVex.Core.Extensions;

/// <summary>
/// HTTP content that streams a file in fixed-size chunks and reports the bytes sent after each chunk.
/// </summary>
public class ProgressableStreamContent : HttpContent
{
    private readonly Stream _content;
    private readonly int _bufferSize;
    private readonly Action<long, long>? _progress;

    /// <summary>
    /// Wraps a stream to be sent as HTTP content.
    /// </summary>
    /// <param name="content">The stream to send.</param>
    /// <param name="bufferSize">The size of each chunk written.</param>
    /// <param name="progress">Called with (bytes sent, total bytes) after each chunk.</param>
    public ProgressableStreamContent(Stream content, int bufferSize, Action<long, long>? progress)
    {
        _content = content ?? throw new ArgumentNullException(nameof(content));
        _bufferSize = bufferSize;
        _progress = progress;
        Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
    }

    protected override Task SerializeToStreamAsync(Stream stream, TransportContext? context)
        => SerializeToStreamAsync(stream, context, CancellationToken.None);

    protected override async Task SerializeToStreamAsync(Stream stream, TransportContext? context, CancellationToken cancellationToken)
    {
        // bufferSize must be positive. With zero, the first read returns 0 and no bytes are
        // written.
        var buffer = new byte[_bufferSize];
        // Length requires a seekable stream. Reading starts at the current position, so sent
        // reaches total only from position 0.
        long total = _content.Length;
        long sent = 0;
        int read;

        // Reports (0, total) before the first chunk, then the cumulative count after each write.
        _progress?.Invoke(0, total);
        while ((read = await _content.ReadAsync(buffer.AsMemory(0, buffer.Length), cancellationToken)) > 0)
        {
            await stream.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
            sent += read;
            _progress?.Invoke(sent, total);
        }
    }

    /// <summary>
    /// Always reports a length, so the request carries Content-Length taken from the stream.
    /// </summary>
    protected override bool TryComputeLength(out long length)
    {
        length = _content.Length;
        return true;
    }

    protected override void Dispose(bool disposing)
    {
        // Disposing this content also disposes the wrapped stream.
        if (disposing)
            _content.Dispose();
        base.Dispose(disposing);
    }
}

using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Maui.Graphics.Platform;
using SkiaSharp;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Models.Requests;
using ObleVex.Core.Services;

namespace ObleVex.Core.Graphics.Services;

/// <summary>
/// Generates thumbnail previews for uploaded files.
/// Produces two tiers: a tiny image for the resource list and a full image for navigation list cards.
/// </summary>
public class ThumbnailService : IThumbnailService
{
    /// <summary>
    /// Builds a thumbnail service with its logging context.
    /// </summary>
    public ThumbnailService()
    {
        // The tag is the runtime type name.
        _logContext = GetType().Name;
    }

    #region private members

    /// <summary>
    /// Bounds the long side of the minimal preview used by resource list rows.
    /// </summary>
    private const int TinySize = 200;

    /// <summary>
    /// Bounds the long side of the full preview used by navigation list cards.
    /// </summary>
    private const int FullSize = 1920;

    /// <summary>
    /// Defines the WebP encoding quality shared by both thumbnail tiers.
    /// </summary>
    private const int Quality = 75;

    /// <summary>
    /// Carries the tag attached to log records produced by this service.
    /// </summary>
    private readonly string _logContext;

    /// <summary>
    /// Decodes the source image and builds both thumbnail tiers off the calling thread.
    /// </summary>
    /// <param name="filePath">The local path of the source file.</param>
    /// <param name="uuid">The server identifier of the source file.</param>
    /// <returns>The pair holding the tiny and full thumbnails, or both null on failure.</returns>
    public async Task<(Thumbnail tiny, Thumbnail full)> GeneratePreviewsAsync(
        string filePath, string uuid = "")
    {
        // Decoding and encoding run on a pool thread; every failure ends as (null, null), never as
        // an exception.
        return await Task.Run(() =>
        {
            try
            {
                // A missing file returns both null without a log record.
                if (!File.Exists(filePath)) return (null, null);

                SKBitmap rawBitmap = null;
                SKEncodedOrigin exifOrigin = SKEncodedOrigin.Default;

                using (var stream = File.OpenRead(filePath))
                {
                    // The codec route is tried first because it also yields the EXIF orientation;
                    // the codec is null when the format is not recognised.
                    var codec = SKCodec.Create(stream);
                    if (codec != null)
                    {
                        using (codec)
                        {
                            exifOrigin = codec.EncodedOrigin;
                            rawBitmap = SKBitmap.Decode(codec);
                        }
                    }
                }

                // First fallback: plain decode from a fresh stream. exifOrigin keeps whatever the
                // codec reported, so a bitmap found here can still be rotated by it.
                if (rawBitmap == null)
                {
                    using (var streamFallback = File.OpenRead(filePath))
                        rawBitmap = SKBitmap.Decode(streamFallback);

                    if (rawBitmap == null)
                    {
                        try
                        {
                            // Last fallback: the platform decoder reads the file and it is
                            // re-encoded to PNG in memory so Skia can decode it. A failure here is
                            // logged and does not abort.
                            using var streamSys = File.OpenRead(filePath);
                            using var nativeImage = PlatformImage.FromStream(streamSys);
                            if (nativeImage != null)
                            {
                                using var memStream = new MemoryStream();
                                nativeImage.Save(memStream, Microsoft.Maui.Graphics.ImageFormat.Png);
                                memStream.Position = 0;
                                rawBitmap = SKBitmap.Decode(memStream);

                                Tracer.Log(LogLevel.Info, LogCategory.System, _logContext,
                                    "Decodifica di sistema (Maui.Graphics) riuscita.");
                            }
                        }
                        catch (Exception ex2)
                        {
                            Tracer.Log(LogLevel.Error, LogCategory.System, _logContext,
                                $"Anche Maui.Graphics ha fallito: {ex2.Message}");
                        }
                    }
                }

                if (rawBitmap == null)
                {
                    Tracer.Log(LogLevel.Warning, LogCategory.System, _logContext,
                        $"Impossibile decodificare {Path.GetFileName(filePath)} con alcuno dei motori disponibili.");
                    return (null, null);
                }

                SKBitmap finalBitmap = rawBitmap;
                // Only a non-default orientation makes a rotated copy; otherwise both tiers use
                // the decoded bitmap as is.
                if (exifOrigin != SKEncodedOrigin.Default)
                    finalBitmap = ApplyUniversalRotation(rawBitmap, exifOrigin);

                // Both tiers are scaled from the same oriented bitmap, so they share orientation
                // and aspect.
                var full = CreateThumbnail(finalBitmap, FullSize, uuid);
                var tiny = CreateThumbnail(finalBitmap, TinySize, uuid);

                // The rotated copy is disposed only when it is a distinct bitmap; the decoded one
                // always is.
                if (finalBitmap != rawBitmap) finalBitmap.Dispose();
                rawBitmap.Dispose();

                // The tuple holds tiny first, although full is built first.
                return (tiny, full);
            }
            catch (Exception exc)
            {
                Tracer.Log(LogLevel.Error, LogCategory.System, _logContext,
                    $"Errore critico: {exc.Message}");
                return (null, null);
            }
        });
    }

    /// <summary>
    /// Realigns bitmap pixels to match their EXIF orientation tag.
    /// </summary>
    /// <param name="source">The decoded bitmap to transform.</param>
    /// <param name="origin">The EXIF orientation tag read from the file.</param>
    /// <returns>A pixel-baked bitmap oriented correctly for display.</returns>
    private SKBitmap ApplyUniversalRotation(SKBitmap source, SKEncodedOrigin origin)
    {
        // These four origins turn the image by 90° or 270°, so width and height swap.
        bool isRotated = origin == SKEncodedOrigin.LeftBottom ||
                         origin == SKEncodedOrigin.RightTop ||
                         origin == SKEncodedOrigin.RightBottom ||
                         origin == SKEncodedOrigin.LeftTop;

        // Example: a 4000×3000 source tagged RightTop gives a 3000×4000 result.
        int resultWidth = isRotated ? source.Height : source.Width;
        int resultHeight = isRotated ? source.Width : source.Height;

        // Cleared to transparent, so any pixel the transform does not reach stays transparent
        // rather than undefined.
        SKBitmap rotatedBitmap = new SKBitmap(resultWidth, resultHeight, isOpaque: false);
        SKMatrix transform = GetExifMatrix(origin, source.Width, source.Height);

        using (SKCanvas canvas = new SKCanvas(rotatedBitmap))
        {
            canvas.Clear(SKColors.Transparent);
            canvas.SetMatrix(transform);
            canvas.DrawBitmap(source, 0, 0, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Nearest));
        }

        return rotatedBitmap;
    }

    /// <summary>
    /// Scales the bitmap proportionally and encodes it as a WebP thumbnail.
    /// </summary>
    /// <param name="source">The decoded and oriented source bitmap.</param>
    /// <param name="targetLongSide">The bound applied to the long side of the result.</param>
    /// <param name="uuid">The server identifier of the source file.</param>
    /// <returns>The encoded thumbnail, or null if scaling or encoding fails.</returns>
    private Thumbnail CreateThumbnail(SKBitmap source, int targetLongSide, string uuid)
    {
        int originW = source.Width;
        int originH = source.Height;

        // The smaller ratio fits the long side to the bound; capping at 1 never upscales. Example:
        // 4000×3000 gives 1920×1440 full and 200×150 tiny; 800×600 stays 800×600.
        float ratio = Math.Min((float)targetLongSide / originW, (float)targetLongSide / originH);
        if (ratio > 1f) ratio = 1f;

        // Sizes are truncated toward zero.
        int finalW = (int)(originW * ratio);
        int finalH = (int)(originH * ratio);

        using (SKBitmap scaled = new SKBitmap(finalW, finalH))
        {
            // A failed scale yields null for this tier only; the other tier is built
            // independently.
            if (!source.ScalePixels(scaled, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear)))
                return null;

            using (var image = SKImage.FromBitmap(scaled))
            using (var webp = image.Encode(SKEncodedImageFormat.Webp, Quality))
            {
                if (webp == null) return null;

                // GeneratedAt is local time.
                return new Thumbnail
                {
                    UuidContent = uuid,
                    ThumbnailData = webp.ToArray(),
                    MimeType = "image/webp",
                    Width = finalW,
                    Height = finalH,
                    GeneratedAt = DateTime.Now
                };
            }
        }
    }

    /// <summary>
    /// Resolves the Skia transform matrix matching an EXIF orientation tag.
    /// </summary>
    /// <param name="origin">The EXIF orientation tag.</param>
    /// <param name="width">The width of the unrotated source bitmap.</param>
    /// <param name="height">The height of the unrotated source bitmap.</param>
    /// <returns>The transform matrix that realigns the pixels.</returns>
    private SKMatrix GetExifMatrix(SKEncodedOrigin origin, int width, int height)
    {
        SKMatrix matrix = SKMatrix.Identity;

        switch (origin)
        {
            case SKEncodedOrigin.TopRight:
                matrix = SKMatrix.CreateScale(-1, 1);
                // TransX and TransY are assigned, not added; this holds because the scales and
                // rotations about the origin carry no translation. The value shifts the mirrored
                // or rotated image back into positive coordinates.
                matrix.TransX = width;
                break;
            case SKEncodedOrigin.BottomRight:
                // Turning 180° about the centre keeps the image in place with no extra shift.
                matrix = SKMatrix.CreateRotationDegrees(180, width / 2f, height / 2f);
                break;
            case SKEncodedOrigin.BottomLeft:
                matrix = SKMatrix.CreateScale(1, -1);
                matrix.TransY = height;
                break;
            case SKEncodedOrigin.LeftTop:
                matrix = SKMatrix.CreateRotationDegrees(90, 0, 0);
                matrix.PostConcat(SKMatrix.CreateScale(-1, 1));
                matrix.TransX = height;
                break;
            case SKEncodedOrigin.RightTop:
                matrix = SKMatrix.CreateRotationDegrees(90, 0, 0);
                matrix.TransX = height;
                break;
            case SKEncodedOrigin.RightBottom:
                matrix = SKMatrix.CreateRotationDegrees(90, 0, 0);
                matrix.PostConcat(SKMatrix.CreateScale(1, -1));
                matrix.TransX = height;
                matrix.TransY = width;
                break;
            case SKEncodedOrigin.LeftBottom:
                matrix = SKMatrix.CreateRotationDegrees(270, 0, 0);
                matrix.TransY = width;
                break;
            // Default and TopLeft need no change.
            default:
                matrix = SKMatrix.Identity;
                break;
        }

        return matrix;
    }

    #endregion
}

using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Models.Requests;
using Microsoft.Maui.Graphics.Platform;
using SkiaSharp;

// Specifica gli alias per evitare conflitti di nome
using MauiImage = Microsoft.Maui.Graphics.IImage;
using MauiImageFormat = Microsoft.Maui.Graphics.ImageFormat;

namespace ObleVex.Core.Services;

/// <summary>
/// Servizio cross-platform per la generazione di anteprime ridimensionate.
/// Supporta MacCatalyst e Windows tramite SkiaSharp e architettura agnostica.
/// </summary>
public class ThumbnailService : IThumbnailService
{
    private const int TinySize = 200;
    private const int FullSize = 1920;
    private const int Quality = 75; // Ottimale per WebP: qualità percepita alta con dimensioni ridotte

    public async Task<(Thumbnail? tiny, Thumbnail? full)> GeneratePreviewsAsync(string filePath, string uuid = "")
    {
        // Decoding and encoding run on the thread pool; any exception inside is logged and turned
        // into (null, null), so the task does not fault.
        return await Task.Run(() =>
        {
            try
            {
                // A missing file gives (null, null) without a log entry.
                if (!File.Exists(filePath)) return (null, null);

                SKBitmap? sourceBitmap = null;
                var origin = SkiaSharp.SKEncodedOrigin.TopLeft; // Default: nessuna rotazione

                // 1. DECODIFICA CON SKCODEC (legge anche l'orientamento EXIF)
                using (var fileStream = File.OpenRead(filePath))
                {
                    // SKCodec.Create gives null for an unrecognised stream. Only this path reads
                    // the EXIF origin, so images from the fallbacks below keep TopLeft and are
                    // never rotated.
                    using (var codec = SKCodec.Create(fileStream))
                    {
                        if (codec != null)
                        {
                            origin = codec.EncodedOrigin;
                            sourceBitmap = SKBitmap.Decode(codec);
                        }
                    }
                }

                // 2. FALLBACK: DECODIFICA SKIASHARP NATIVA
                if (sourceBitmap == null)
                {
                    using var fileStream = File.OpenRead(filePath);
                    sourceBitmap = SKBitmap.Decode(fileStream);
                }

                // 3. FALLBACK ULTIMO: MAUI.GRAPHICS
                if (sourceBitmap == null)
                {
                    try
                    {
                        using var fileStream = File.OpenRead(filePath);

                        // Carichiamo come MauiImage
                        MauiImage? loadedImage = PlatformImage.FromStream(fileStream, MauiImageFormat.Png);

                        if (loadedImage != null)
                        {
                            // Riscriviamo l'immagine in PNG su un MemoryStream
                            using var ms = new MemoryStream();
                            // Re-encoding as PNG lets SkiaSharp decode an image that only the
                            // platform decoder could read.
                            loadedImage.Save(ms, MauiImageFormat.Png, 1.0f);
                            ms.Position = 0;

                            // Carichiamo il MemoryStream in SkiaSharp
                            sourceBitmap = SKBitmap.Decode(ms);

                            Tracer.Log(LogLevel.Info, LogCategory.File, nameof(ThumbnailService),
                                $"Decodifica di sistema (Maui.Graphics) riuscita.");
                        }
                    }
                    catch (Exception mauiEx)
                    {
                        Tracer.Log(LogLevel.Debug, LogCategory.File, nameof(ThumbnailService),
                            $"Anche Maui.Graphics ha fallito: {mauiEx.Message}");
                    }
                }

                if (sourceBitmap == null)
                {
                    Tracer.Log(LogLevel.Warning, LogCategory.File, nameof(ThumbnailService),
                         $"Impossibile decodificare {Path.GetFileName(filePath)} con alcuno dei motori disponibili.");
                    return (null, null);
                }

                // --- ORIENTAMENTO UNIVERSALE ---
                var managedBitmap = sourceBitmap; // Contenitore per il ciclo di vita
                // TopLeft needs no transform, so no second bitmap is allocated.
                if (origin != SkiaSharp.SKEncodedOrigin.TopLeft)
                {
                    managedBitmap = ApplyUniversalRotation(sourceBitmap, origin);
                }

                // --- RESIZING ---
                var fullThumb = CreateThumbnail(managedBitmap, FullSize, uuid);
                // Both sizes come from the same upright bitmap; the tuple returns tiny first, the
                // reverse of creation order.
                var tinyThumb = CreateThumbnail(managedBitmap, TinySize, uuid);

                // Distruggiamo tutto ciò che abbiamo allocato
                if (managedBitmap != sourceBitmap) managedBitmap.Dispose();
                sourceBitmap.Dispose();

                return (tinyThumb, fullThumb);
            }
            catch (Exception ex)
            {
                Tracer.Log(LogLevel.Error, LogCategory.File, nameof(ThumbnailService), $"Errore critico: {ex.Message}");
                return (null, null);
            }
        });
    }

    /// <summary>
    /// Applica l'orientamento EXIF all'immagine, restituendo una bitmap dritta.
    /// </summary>
    private SKBitmap ApplyUniversalRotation(SKBitmap source, SkiaSharp.SKEncodedOrigin origin)
    {
        // 1. Determina se serve scambiare larghezza/altezza (quando ruotiamo di 90 o 270)
        bool swap = origin == SkiaSharp.SKEncodedOrigin.LeftTop  ||
                    origin == SkiaSharp.SKEncodedOrigin.RightTop ||
                    origin == SkiaSharp.SKEncodedOrigin.RightBottom ||
                    origin == SkiaSharp.SKEncodedOrigin.LeftBottom;

        // Example: a 4000x3000 bitmap with origin RightTop gives a 3000x4000 destination.
        int w = swap ? source.Height : source.Width;
        int h = swap ? source.Width : source.Height;

        // 2. Crea bitmap di destinazione
        var rotatedBitmap = new SKBitmap(w, h, isOpaque: false);

        // 3. Matrice di Trasformazione Universale EXIF
        SKMatrix matrix = GetExifMatrix(origin, source.Width, source.Height);

        // 4. Applica sul canvas
        using (var canvas = new SKCanvas(rotatedBitmap))
        {
            canvas.Clear(SKColors.Transparent);
            canvas.SetMatrix(matrix);

            // Disegniamo con un sampling di alta qualità
            canvas.DrawBitmap(source, 0, 0, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
        }

        return rotatedBitmap;
    }

    private Thumbnail? CreateThumbnail(SKBitmap source, int targetLongSide, string uuid)
    {
        // Calcoliamo le dimensioni finali mantenendo rigorosamente le proporzioni
        int origWidth = source.Width;
        int origHeight = source.Height;

        // The long side is fitted to the target: 4000x3000 gives scale 0.48 and 1920x1440 for
        // FullSize, or scale 0.05 and 200x150 for TinySize.
        float scale = Math.Min((float)targetLongSide / origWidth, (float)targetLongSide / origHeight);
        if (scale > 1.0f) scale = 1.0f; // Non facciamo upscale di immagini piccole

        // The cast truncates, so a very thin image can end up 0 pixels on its short side, e.g.
        // 10000x30 at 200 gives 200x0.
        int width = (int)(origWidth * scale);
        int height = (int)(origHeight * scale);

        using var thumbBitmap = new SKBitmap(width, height, isOpaque: false);
        // Resizing ad alta qualità con filtro lineare e mipmap lineari
        if (!source.ScalePixels(thumbBitmap, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear)))
            return null;

        using var image = SKImage.FromBitmap(thumbBitmap);
        using var data = image.Encode(SKEncodedImageFormat.Webp, Quality);
        if (data == null)
            return null;

        return new Thumbnail
        {
            UuidContent = uuid,
            ThumbnailData = data.ToArray(),
            MimeType = "image/webp",
            Width = width,
            Height = height,
            GeneratedAt = DateTime.Now
        };
    }

    /// <summary>
    /// Restituisce la matrice di trasformazione per ogni orientamento EXIF.
    /// Gestisce sia la rotazione che eventuali flip.
    /// </summary>
    private SKMatrix GetExifMatrix(SkiaSharp.SKEncodedOrigin origin, int width, int height)
    {
        // Identity is kept for TopLeft and for any origin not listed.
        SKMatrix matrix = SKMatrix.Identity;

        switch (origin)
        {
            case SkiaSharp.SKEncodedOrigin.TopRight: // Mirrored Horizontal
                // Each translation moves the flipped or rotated image back into the positive
                // quadrant: here (x, y) maps to (width - x, y).
                matrix = SKMatrix.CreateScale(-1, 1);
                matrix.TransX = width;
                break;

            case SkiaSharp.SKEncodedOrigin.BottomRight: // Rotated 180
                matrix = SKMatrix.CreateRotationDegrees(180, width / 2f, height / 2f);
                break;

            case SkiaSharp.SKEncodedOrigin.BottomLeft: // Mirrored Vertical
                matrix = SKMatrix.CreateScale(1, -1);
                matrix.TransY = height;
                break;

            case SkiaSharp.SKEncodedOrigin.LeftTop: // Mirrored Horizontal + Rotated 90
                matrix = SKMatrix.CreateRotationDegrees(90, 0, 0);
                matrix.PostConcat(SKMatrix.CreateScale(-1, 1));
                break;

            case SkiaSharp.SKEncodedOrigin.RightTop: // Rotated 90
                matrix = SKMatrix.CreateRotationDegrees(90, 0, 0);
                // Rotating 90 degrees maps (x, y) to (-y, x); shifting by height gives (height -
                // y, x) inside the swapped destination.
                matrix.TransX = height;
                break;

            case SkiaSharp.SKEncodedOrigin.RightBottom: // Mirrored Horizontal + Rotated 270
                matrix = SKMatrix.CreateRotationDegrees(90, 0, 0);
                matrix.PostConcat(SKMatrix.CreateScale(1, -1));
                matrix.TransX = height;
                matrix.TransY = width;
                break;

            case SkiaSharp.SKEncodedOrigin.LeftBottom: // Rotated 270
                matrix = SKMatrix.CreateRotationDegrees(270, 0, 0);
                // Rotating 270 degrees maps (x, y) to (y, -x); shifting by width gives (y, width -
                // x).
                matrix.TransY = width;
                break;
        }

        return matrix;
    }
}

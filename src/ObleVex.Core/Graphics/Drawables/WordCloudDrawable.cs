/*
 * Draws a word cloud from tag usage counts onto a .NET MAUI canvas. SetData stores the words and
 * palette and marks the layout stale. Draw re-runs placement when the data changed or the canvas
 * size moved by more than a pixel, then rebuilds a cached composite image and draws it. Placement
 * sorts words by count and maps counts linearly to font sizes. Each word then walks a spiral out
 * from a point above the centre until its glyph mask fits a coarse occupancy grid, repeating whole
 * passes at larger or smaller font scales. UpdatePalette recolours the existing placements without
 * moving them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Platform;
using SkiaSharp;
using ObleVex.Core.Languages;
using ObleVex.Core.Models.Responses;

namespace ObleVex.Core.Graphics.Drawables;

public class WordCloudDrawable : IDrawable
{
    private const float MinFontSize = 22f;
    private const float MaxFontSize = 58f;
    private const float SpiralStep = 0.15f; // radians (~8.6°)
    private const float SpiralGrowth = 0.35f; // radius growth per radian
    /// <summary>
    /// With the spiral constants below, 6000 steps carry the radius out to 6000 × 0.15 × 0.35 = 315
    /// pixels, so a word with no free spot within about that distance of the centre is dropped from
    /// the pass.
    /// </summary>
    private const int MaxIterations = 6000;
    private const float ShrinkStep = 0.85f; // per-pass font scale decay
    private const float MinFontScale = 0.35f; // lower bound for the adaptive placement shrink
    private const float GrowStep = 1.12f; // per-pass font scale growth when space permits
    private const float MaxFontScale = 2.2f; // upper bound for the adaptive placement growth
    /// <summary>
    /// A 100×30 px word sprite becomes a 50×15 cell mask, and a 400×300 canvas becomes a 200×150
    /// cell grid.
    /// </summary>
    private const int MaskCellSizePx = 2; // Grid resolution for collision detection.
    private const byte MaskAlphaThreshold = 20; // Alpha threshold for solid shape pixels.
    private const float RotationProbability = 0.22f; // Chance a word is rendered vertical.
    /// <summary>
    /// With six words or fewer, GetRotationProbability returns zero, so no word is rotated.
    /// </summary>
    private const int SparseWordCountThreshold = 6;

    /// <summary>
    /// Measuring, masking and rendering all use this one typeface, so the collision mask matches
    /// the ink that is finally drawn; the null family name asks Skia for its default family in
    /// bold.
    /// </summary>
    private static readonly SKTypeface WordTypeface = SKTypeface.FromFamilyName(
        null,
        SKFontStyleWeight.Bold,
        SKFontStyleWidth.Normal,
        SKFontStyleSlant.Upright);

    /// <summary>
    /// Canvas size used by the last layout, compared in Draw with a one-pixel tolerance.
    /// </summary>
    private float _lastWidth;
    private float _lastHeight;

    private List<TagUsageStat> _words = [];
    private string[] _palette = [];
    /// <summary>
    /// Composite of every placed word, rebuilt only when _imageDirty is set and disposed before
    /// being replaced.
    /// </summary>
    private IImage? _cachedImage;

    /// <summary>
    /// Drives both the rotation choice and the spiral start angle, so each relayout of the same
    /// data can give a different arrangement.
    /// </summary>
    private readonly Random _random = new();
    /// <summary>
    /// Result of the last layout, with positions relative to the top-left of the rectangle passed
    /// to Draw.
    /// </summary>
    private List<PlacedWord> _placedWords = [];

    /// <summary>
    /// A stale layout also forces a new image in Draw, while a stale image alone only re-renders
    /// the existing placements.
    /// </summary>
    private bool _layoutDirty = true;
    private bool _imageDirty = true;

    public void SetData(IEnumerable<TagUsageStat>? words, string[] palette)
    {
        // The sequence is copied into a new list, and null becomes an empty list, which makes Draw
        // show the no-data message.
        _words = (words == null ? [] : [.. words]);
        _palette = palette is { Length: > 0 } ? palette : ["#0EA5E9"];
        _layoutDirty = true;
    }

    public void UpdatePalette(string[] palette)
    {
        if (palette is not { Length: > 0 })
            return;

        _palette = palette;

        // With nothing placed yet, only the new palette is stored and the next layout picks it up.
        if (_placedWords.Count == 0)
            return;

        var recolored = new List<PlacedWord>(_placedWords.Count);
        foreach (var placement in _placedWords)
        {
            // The stored index may come from a longer palette, so it wraps: index 5 with three
            // colours selects colour 2.
            var paletteIndex = placement.PaletteIndex % _palette.Length;
            // The record copy keeps position, size and rotation, so only the colour changes and no
            // relayout happens.
            recolored.Add(placement with
            {
                WordColor = ParseHex(_palette[paletteIndex])
            });
        }

        _placedWords = recolored;
        _imageDirty = true;
    }

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        canvas.Antialias = true;
        canvas.FillColor = Colors.Transparent;
        canvas.FillRectangle(dirtyRect);

        if (_words.Count == 0)
        {
            DrawEmpty(canvas, dirtyRect);
            return;
        }

        // Sub-pixel jitter in the reported size does not trigger a full, randomised re-placement.
        var sizeChanged = Math.Abs(_lastWidth - dirtyRect.Width) > 1f
                       || Math.Abs(_lastHeight - dirtyRect.Height) > 1f;

        if (_layoutDirty || sizeChanged)
        {
            ComputeLayoutWithShrinkToFit(dirtyRect.Width, dirtyRect.Height);
            _lastWidth = dirtyRect.Width;
            _lastHeight = dirtyRect.Height;
            _layoutDirty = false;
            _imageDirty = true;
        }

        if (_imageDirty)
        {
            _cachedImage?.Dispose();
            _cachedImage = BuildCompositeImage(dirtyRect.Width, dirtyRect.Height);
            _imageDirty = false;
        }

        if (_cachedImage != null)
            canvas.DrawImage(_cachedImage, dirtyRect.X, dirtyRect.Y, dirtyRect.Width, dirtyRect.Height);
    }

    private IImage? BuildCompositeImage(float width, float height)
    {
        if (_placedWords.Count == 0)
            return null;

        // The ceiling and floor of one keep the bitmap valid, so a zero-width canvas gives a 1×1
        // bitmap.
        var pixelWidth = Math.Max(1, (int)MathF.Ceiling(width));
        var pixelHeight = Math.Max(1, (int)MathF.Ceiling(height));

        using var bitmap = new SKBitmap(new SKImageInfo(pixelWidth, pixelHeight, SKColorType.Rgba8888, SKAlphaType.Premul));
        using (var skCanvas = new SKCanvas(bitmap))
        {
            skCanvas.Clear(SKColors.Transparent);

            foreach (var placement in _placedWords)
            {
                // Each word is rendered again by the same routine that built its mask, so the
                // drawn ink lines up with the cells it reserved.
                using var sprite = RenderWordSprite(placement.Text, placement.FontSize, placement.Rotated, ToSkColor(placement.WordColor));
                using var spriteImage = SKImage.FromBitmap(sprite);
                skCanvas.DrawImage(spriteImage, placement.X, placement.Y, new SKSamplingOptions(SKFilterMode.Nearest, SKMipmapMode.None));
            }

            skCanvas.Flush();
        }

        // The Skia bitmap is round-tripped through PNG bytes so it can be loaded as a MAUI
        // platform image.
        using var image = SKImage.FromBitmap(bitmap);
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        using var ms = new MemoryStream(data.ToArray());
        ms.Position = 0;
        return PlatformImage.FromStream(ms);
    }

    /// <summary>
    /// X and Y are the sprite's top-left corner, snapped to multiples of the cell size;
    /// PaletteIndex is kept so UpdatePalette can recolour without relayout.
    /// </summary>
    private record PlacedWord(
        string   Text,
        float    X,
        float    Y,
        float    Width,
        float    Height,
        float    FontSize,
        Color    WordColor,
        int      PaletteIndex,
        bool     Rotated);

    private void ComputeLayoutWithShrinkToFit(float width, float height)
    {
        if (_words.Count == 0)
        {
            _placedWords = [];
            return;
        }

        // Placing the most used words first gives them the spots nearest the centre.
        var sorted   = _words.OrderByDescending(w => w.UsageCount).ToList();
        var maxCount = sorted[0].UsageCount;
        var minCount = sorted.Min(w => w.UsageCount);
        // When all counts are equal, the range becomes 1, every word gets t = 0, and all are drawn
        // at the minimum size.
        var range    = Math.Max(maxCount - minCount, 1L);
        var fontScale = 1f;

        var placed = TryPlaceAll(sorted, width, height, minCount, range, fontScale);

        // Every word fit, so the scale is grown by 1.12 per pass (1.12, 1.2544, …) while it is
        // below 2.2, keeping the last pass that still placed everything.
        if (placed.Count == sorted.Count)
        {
            var best = placed;
            var upwardScale = fontScale;

            while (upwardScale < MaxFontScale)
            {
                var grownScale = upwardScale * GrowStep;
                var grown = TryPlaceAll(sorted, width, height, minCount, range, grownScale);

                // Placement is random, so one failed growth pass ends the search even though a
                // retry at that scale might succeed.
                if (grown.Count != sorted.Count)
                    break;

                best = grown;
                upwardScale = grownScale;
            }

            _placedWords = best;
            return;
        }

        var partialFallback = placed.Count > 0 ? placed : null;
        var downwardScale = fontScale;
        // Shrinking runs 0.85, 0.7225, … down past 0.35, seven passes at most, and stops at the
        // first pass that places every word.
        while (downwardScale > MinFontScale)
        {
            downwardScale *= ShrinkStep;

            var shrunk = TryPlaceAll(sorted, width, height, minCount, range, downwardScale);
            if (shrunk.Count == sorted.Count)
            {
                _placedWords = shrunk;
                return;
            }

            // A strictly larger count is needed to replace the fallback, so on a tie the earlier
            // pass with larger fonts is kept.
            if (partialFallback == null || shrunk.Count > partialFallback.Count)
                partialFallback = shrunk;
        }

        _placedWords = partialFallback ?? [];
    }

    private static float GetRotationProbability(int wordCount)
        => wordCount > SparseWordCountThreshold ? RotationProbability : 0f;

    private List<PlacedWord> TryPlaceAll(
        List<TagUsageStat> sorted,
        float width,
        float height,
        long minCount,
        long range,
        float fontScale)
    {
        var placed = new List<PlacedWord>();
        var effectiveMin = MinFontSize * fontScale;
        var effectiveMax = MaxFontSize * fontScale;
        var maxWordWidth = width * 0.90f;

        // minCount + range equals the top count unless all counts are equal; then range is 1,
        // nothing matches, and the fallback picks the words sharing the top count.
        var largestWords = sorted.Where(w => w.UsageCount == minCount + range).ToList();
        if (largestWords.Count == 0)
            largestWords = sorted.Where(w => w.UsageCount == sorted[0].UsageCount).ToList();

        var adaptiveMax = effectiveMax;
        foreach (var word in largestWords)
        {
            var measuredWidth = MeasureTextWidth(word.TagWord, effectiveMax);
            if (measuredWidth > maxWordWidth)
            {
                // Width is treated as proportional to font size: with a 360 px limit and a word
                // measuring 450 px at 58, the cap becomes 58 × 360 / 450 = 46.4.
                var maxFontThatFits = effectiveMax * maxWordWidth / measuredWidth;
                adaptiveMax = MathF.Min(adaptiveMax, maxFontThatFits);
            }
        }

        // The cap never drops below the minimum size plus 4 × scale, so sizes still vary, even if
        // this lets the widest word exceed 90% of the width.
        adaptiveMax = MathF.Max(adaptiveMax, effectiveMin + 4f * fontScale);

        var gridCols = Math.Max(1, (int)MathF.Ceiling(width / MaskCellSizePx));
        var gridRows = Math.Max(1, (int)MathF.Ceiling(height / MaskCellSizePx));
        var occupiedGrid = new bool[gridRows, gridCols];

        var cx = width / 2f;
        // The spiral starts at 41% of the height, so on a 500 px canvas cy is 205 and the cloud
        // sits above the middle.
        var cy = height / 2f * 0.82f;
        var paletteIndexCounter = 0;
        var rotationProbability = GetRotationProbability(sorted.Count);

        foreach (var word in sorted)
        {
            // With a scale of 1 and no width cap, counts from 2 to 10, and a count of 6, t = 0.5
            // and the font size is 22 + 0.5 × 36 = 40.
            var t = (float)(word.UsageCount - minCount) / range;
            var fontSize = effectiveMin + t * (adaptiveMax - effectiveMin);

            var rotate = _random.NextSingle() < rotationProbability;
            var mask = BuildWordMask(word.TagWord, fontSize, rotate);

            // Colours cycle in sorted order, and the counter advances even for words that fail to
            // place.
            var paletteIndex = paletteIndexCounter % _palette.Length;
            var wordColor = ParseHex(_palette[paletteIndex]);
            paletteIndexCounter++;

            var theta = _random.NextSingle() * MathF.PI * 2f;
            var r = 0f;

            for (var iterationCount = 0; iterationCount < MaxIterations; iterationCount++)
            {
                // The spiral point marks the centre of the sprite, so half its size is subtracted
                // to get the top-left corner.
                var x = cx + r * MathF.Cos(theta) - mask.PixelWidth / 2f;
                var y = cy + r * MathF.Sin(theta) - mask.PixelHeight / 2f;

                // Snapping to whole cells keeps the mask aligned with the grid, at the cost of
                // moving the word by up to one cell.
                var gridX = (int)MathF.Round(x / MaskCellSizePx);
                var gridY = (int)MathF.Round(y / MaskCellSizePx);

                // The whole mask must lie inside the grid; an out-of-bounds point is skipped and
                // the spiral continues, because later angles may land inside.
                var inBounds = gridX >= 0
                            && gridY >= 0
                            && gridX + mask.Cols <= gridCols
                            && gridY + mask.Rows <= gridRows;

                if (inBounds && !CollidesWithOccupancy(mask, occupiedGrid, gridX, gridY))
                {
                    MarkOccupancy(mask, occupiedGrid, gridX, gridY);
                    // A word that exhausts its iterations is silently left out, which is how
                    // ComputeLayoutWithShrinkToFit sees a failed pass.
                    placed.Add(new PlacedWord(word.TagWord, gridX * MaskCellSizePx, gridY * MaskCellSizePx, mask.PixelWidth, mask.PixelHeight, fontSize, wordColor, paletteIndex, rotate));
                    break;
                }

                theta += SpiralStep;
                r += SpiralGrowth * SpiralStep;
            }
        }

        return placed;
    }

    /// <summary>
    /// The caller must already have checked that the mask fits in bounds; only solid cells are
    /// tested, so words can interlock inside each other's bounding boxes.
    /// </summary>
    private static bool CollidesWithOccupancy(WordMask mask, bool[,] occupancy, int gridX0, int gridY0)
    {
        for (var row = 0; row < mask.Rows; row++)
        {
            for (var col = 0; col < mask.Cols; col++)
            {
                if (!mask.Cells[row, col])
                    continue;

                if (occupancy[gridY0 + row, gridX0 + col])
                    return true;
            }
        }

        return false;
    }

    private static void MarkOccupancy(WordMask mask, bool[,] occupancy, int gridX0, int gridY0)
    {
        for (var row = 0; row < mask.Rows; row++)
        {
            for (var col = 0; col < mask.Cols; col++)
            {
                if (!mask.Cells[row, col])
                    continue;

                occupancy[gridY0 + row, gridX0 + col] = true;
            }
        }
    }

    /// <summary>
    /// Returns the width of the glyph ink bounds; it is used only to cap the largest font size.
    /// </summary>
    private static float MeasureTextWidth(string text, float fontSize)
    {
        using var font = new SKFont(WordTypeface, fontSize);
        font.MeasureText(text, out var bounds);
        return bounds.Width;
    }

    /// <summary>
    /// Sizes the bitmap to the tight ink bounds, swapping width and height when rotated; the caller
    /// owns and must dispose the returned bitmap.
    /// </summary>
    private static SKBitmap RenderWordSprite(string text, float fontSize, bool rotate, SKColor color)
    {
        using var font = new SKFont(WordTypeface, fontSize);
        using var paint = new SKPaint
        {
            IsAntialias = true,
            Color = color,
            Style = SKPaintStyle.Fill
        };

        font.MeasureText(text, out var bounds);
        var measuredWidth = MathF.Max(1f, bounds.Width);
        var measuredHeight = MathF.Max(1f, bounds.Height);

        var spriteWidth = rotate ? measuredHeight : measuredWidth;
        var spriteHeight = rotate ? measuredWidth : measuredHeight;
        var pixelWidth = Math.Max(1, (int)MathF.Ceiling(spriteWidth));
        var pixelHeight = Math.Max(1, (int)MathF.Ceiling(spriteHeight));

        var sprite = new SKBitmap(new SKImageInfo(pixelWidth, pixelHeight, SKColorType.Rgba8888, SKAlphaType.Unpremul));
        using var spriteCanvas = new SKCanvas(sprite);
        spriteCanvas.Clear(SKColors.Transparent);

        if (rotate)
        {
            // Rotate 90 degrees clockwise around the top-left origin.
            spriteCanvas.Translate(pixelWidth, 0f);
            // After the rotation, local x runs down the bitmap and local y runs left, and
            // translating by the sprite width keeps the rotated ink inside it.
            spriteCanvas.RotateDegrees(90f);
        }

        // Draw with baseline at (-left, -top) so the glyph ink ends up at local origin (0,0).
        spriteCanvas.DrawText(text, -bounds.Left, -bounds.Top, SKTextAlign.Left, font, paint);
        spriteCanvas.Flush();

        return sprite;
    }

    private static WordMask BuildWordMask(string text, float fontSize, bool rotate)
    {
        // The word is rendered in white because only the alpha channel is read.
        using var sprite = RenderWordSprite(text, fontSize, rotate, SKColors.White);
        var pixelWidth = sprite.Width;
        var pixelHeight = sprite.Height;
        // Indexing treats rows as packed width × 4 bytes, with alpha at byte 3, matching Rgba8888.
        var pixels = sprite.Bytes;

        // Ceiling division, so a 31 px sprite needs 16 cells and the last cell covers only one
        // pixel.
        var gridCols = Math.Max(1, (pixelWidth + MaskCellSizePx - 1) / MaskCellSizePx);
        var gridRows = Math.Max(1, (pixelHeight + MaskCellSizePx - 1) / MaskCellSizePx);
        var cells = new bool[gridRows, gridCols];

        for (var gridRow = 0; gridRow < gridRows; gridRow++)
        {
            for (var gridCol = 0; gridCol < gridCols; gridCol++)
            {
                var solid = false;

                // A cell is solid as soon as any of its up to four pixels has alpha above 20;
                // pixels beyond the sprite edge are skipped.
                for (var offsetRow = 0; offsetRow < MaskCellSizePx && !solid; offsetRow++)
                {
                    var pixelRow = gridRow * MaskCellSizePx + offsetRow;
                    if (pixelRow >= pixelHeight)
                        continue;

                    for (var offsetCol = 0; offsetCol < MaskCellSizePx && !solid; offsetCol++)
                    {
                        var pixelCol = gridCol * MaskCellSizePx + offsetCol;
                        if (pixelCol >= pixelWidth)
                            continue;

                        var idx = (pixelRow * pixelWidth + pixelCol) * 4 + 3;
                        if (pixels[idx] > MaskAlphaThreshold)
                            solid = true;
                    }
                }

                cells[gridRow, gridCol] = solid;
            }
        }

        // Dilation adds a one-cell (2 px) margin around the ink, so neighbouring words do not
        // touch.
        return new WordMask(DilateMask(cells, gridRows, gridCols), gridCols, gridRows, pixelWidth, pixelHeight);
    }

    /// <summary>
    /// Cells is indexed [row, col]; the pixel size is the sprite size, used to centre the word on
    /// the spiral point.
    /// </summary>
    private readonly record struct WordMask(bool[,] Cells, int Cols, int Rows, float PixelWidth, float PixelHeight);

    /// <summary>
    /// Pads each solid cell by one grid unit in the 4 orthogonal directions.
    /// </summary>
    private static bool[,] DilateMask(bool[,] cells, int rows, int cols)
    {
        // Neighbours are read from the original cells, so the padding grows by exactly one cell
        // and does not cascade; at the mask edges it is clipped, not extended.
        var dilated = new bool[rows, cols];

        for (var row = 0; row < rows; row++)
        {
            for (var col = 0; col < cols; col++)
            {
                if (cells[row, col])
                {
                    dilated[row, col] = true;
                    continue;
                }

                var hasSolidNeighbour =
                    (row > 0        && cells[row - 1, col]) ||
                    (row < rows - 1 && cells[row + 1, col]) ||
                    (col > 0        && cells[row, col - 1]) ||
                    (col < cols - 1 && cells[row, col + 1]);

                dilated[row, col] = hasSolidNeighbour;
            }
        }

        return dilated;
    }

    /// <summary>
    /// MAUI colour channels are floats from 0 to 1; each is clamped and truncated, so 0.5 becomes
    /// 127.
    /// </summary>
    private static SKColor ToSkColor(Color color) => new(
        (byte)Math.Clamp(color.Red * 255f, 0f, 255f),
        (byte)Math.Clamp(color.Green * 255f, 0f, 255f),
        (byte)Math.Clamp(color.Blue * 255f, 0f, 255f),
        (byte)Math.Clamp(color.Alpha * 255f, 0f, 255f));

    private static Color ParseHex(string hex)
    {
        try
        {
            // An unparsable palette entry falls back to DodgerBlue instead of aborting the layout.
            return Color.FromArgb(hex);
        }
        catch
        {
            return Colors.DodgerBlue;
        }
    }

    private static void DrawEmpty(ICanvas canvas, RectF rect)
    {
        canvas.FontSize = 14f;
        canvas.FontColor = Color.FromArgb("#94A3B8");
        canvas.Font = Font.Default;
        // The localised no-data message is centred in the rectangle in place of a cloud.
        canvas.DrawString(
            Language.NoDataAvailable,
            rect.X,
            rect.Y,
            rect.Width,
            rect.Height,
            HorizontalAlignment.Center,
            VerticalAlignment.Center);
    }
}

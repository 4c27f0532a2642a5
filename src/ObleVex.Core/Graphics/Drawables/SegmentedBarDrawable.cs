using System;
using System.Collections.Generic;
using Microsoft.Maui.Graphics;
using ObleVex.Core.Languages;
using ObleVex.Core.Models;

namespace ObleVex.Core.Graphics.Drawables;

/// <summary>
/// Renders a segmented horizontal bar where each segment width matches the item percentage.
/// </summary>
public class SegmentedBarDrawable : IDrawable
{
    #region fields & public members

    private const string TrackColorLight = "#D9D9D9";
    private const string TrackColorDark = "#3A3A3A";
    private const string FallbackColorLight = "#0D47A1";
    private const string FallbackColorDark = "#90CAF9";
    private const string TextMutedLight = "#9E9E9E";
    private const string TextMutedDark = "#707070";
    private const string ResidualFillLight = "#D9D9D9";
    private const string ResidualFillDark = "#3A3A3A";
    private const string ResidualHatchLight = "#BFBFBF";
    private const string ResidualHatchDark = "#4A4A4A";
    private const float ResidualHatchSpacing = 6f;
    private const float ResidualHatchStrokeSize = 1.5f;

    /// <summary>
    /// Gets or sets the donut chart items rendered by the drawable.
    /// </summary>
    public List<IDonutChartItem> Statistics { get; set; } = new List<IDonutChartItem>();

    /// <summary>
    /// Gets or sets a value indicating whether the bar is rendered with the dark palette.
    /// </summary>
    public bool IsDarkTheme { get; set; }

    #endregion

    #region interface handlers

    /// <summary>
    /// Draws the segmented bar into the given canvas.
    /// </summary>
    /// <param name="canvas">The drawing surface provided by the control.</param>
    /// <param name="dirtyRect">The available drawing bounds.</param>
    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        // Nothing is drawn but the no-data message when the list is null, empty or has no positive
        // count, so the track never shows without segments.
        if (Statistics == null || Statistics.Count == 0 || Statistics.All(s => s.AbsoluteValue <= 0))
        {
            DrawEmptyState(canvas, dirtyRect);
            return;
        }

        // Height is capped at 16 and the radius is half of it, so both ends of the bar are full
        // semicircles.
        float barHeight = Math.Min(dirtyRect.Height, 16f);
        float y = dirtyRect.Center.Y - barHeight / 2f;
        float cornerRadius = barHeight / 2f;

        // Segments are plain rectangles; clipping to the rounded outline is what rounds the first
        // and last segment. SaveState here pairs with the RestoreState at the end.
        PathF clipPath = new PathF();
        clipPath.AppendRoundedRectangle(dirtyRect.X, y, dirtyRect.Width, barHeight, cornerRadius);
        canvas.SaveState();
        canvas.ClipPath(clipPath);

        // The track covers the whole width, so any share left when percentages sum below 100 shows
        // as track colour.
        canvas.FillColor = Color.FromArgb(Pick(TrackColorLight, TrackColorDark));
        canvas.FillRectangle(dirtyRect.X, y, dirtyRect.Width, barHeight);

        string fallbackColor = Pick(FallbackColorLight, FallbackColorDark);
        float currentX = dirtyRect.X;

        foreach (var stat in Statistics)
        {
            // PercentageValue is on a 0–100 scale: 25 gives 0.25, a quarter of the width.
            double percentage = (double)(stat.PercentageValue / 100m);
            // Zero or negative shares are skipped without moving currentX.
            if (percentage <= 0) continue;

            float segmentWidth = (float)percentage * dirtyRect.Width;

            if (stat.IsResidual)
            {
                DrawResidualSegment(canvas, currentX, y, segmentWidth, barHeight);
            }
            else
            {
                // A null or empty item colour falls back to the theme colour.
                string activeColor = !string.IsNullOrEmpty(stat.ColorHex) ? stat.ColorHex : fallbackColor;
                canvas.FillColor = Color.FromArgb(activeColor);
                canvas.FillRectangle(currentX, y, segmentWidth, barHeight);
            }
            // Segments are laid left to right in list order; anything past the right edge, when
            // shares sum above 100, is cut by the clip.
            currentX += segmentWidth;
        }

        canvas.RestoreState();
    }

    #endregion

    #region private members

    /// <summary>
    /// Draws the residual segment using a neutral background and a diagonal hatch overlay.
    /// </summary>
    /// <param name="canvas">The drawing surface.</param>
    /// <param name="x">The left anchor coordinate of the segment.</param>
    /// <param name="y">The top anchor coordinate of the segment.</param>
    /// <param name="width">The horizontal extent of the segment.</param>
    /// <param name="height">The vertical extent of the segment.</param>
    private void DrawResidualSegment(ICanvas canvas, float x, float y, float width, float height)
    {
        // A zero-width residual draws nothing and skips the state push.
        if (width <= 0) return;

        // The inner rectangle clip nests inside the rounded one and keeps the hatch lines, which
        // start and end outside the segment, within it.
        canvas.SaveState();

        PathF clip = new PathF();
        clip.AppendRectangle(x, y, width, height);
        canvas.ClipPath(clip);

        canvas.FillColor = Color.FromArgb(Pick(ResidualFillLight, ResidualFillDark));
        canvas.FillRectangle(x, y, width, height);

        canvas.StrokeColor = Color.FromArgb(Pick(ResidualHatchLight, ResidualHatchDark));
        canvas.StrokeSize = ResidualHatchStrokeSize;

        // Each line drops one height while moving one height right, a 45° slant. Offsets start at
        // -height so the lower-left corner is crossed. Example: width 30, height 16, spacing 6
        // gives offsets -16 to 44, eleven lines.
        float totalDiag = width + height;
        for (float offset = -height; offset < totalDiag; offset += ResidualHatchSpacing)
        {
            canvas.DrawLine(x + offset, y, x + offset + height, y + height);
        }

        canvas.RestoreState();
    }

    /// <summary>
    /// Draws the empty-data indicator centered in the available area.
    /// </summary>
    /// <param name="canvas">The drawing surface.</param>
    /// <param name="dirtyRect">The available drawing bounds.</param>
    private void DrawEmptyState(ICanvas canvas, RectF dirtyRect)
    {
        // The empty state draws text only, with no track.
        canvas.FontColor = Color.FromArgb(Pick(TextMutedLight, TextMutedDark));
        canvas.FontSize = 13f;
        canvas.DrawString(Language.NoDataAvailable,
            dirtyRect.Center.X, dirtyRect.Center.Y, HorizontalAlignment.Center);
    }

    /// <summary>
    /// Picks the tint matching the current theme mode.
    /// </summary>
    /// <param name="light">The tint used in the light theme.</param>
    /// <param name="dark">The tint used in the dark theme.</param>
    /// <returns>The tint matching the current theme mode.</returns>
    private string Pick(string light, string dark)
    {
        return IsDarkTheme ? dark : light;
    }

    #endregion
}

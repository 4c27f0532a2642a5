using System;
using System.Collections.Generic;
using Microsoft.Maui.Graphics;
using ObleVex.Core.Languages;
using ObleVex.Core.Models;

namespace ObleVex.Core.Graphics.Drawables;

/// <summary>
/// Renders a donut chart from a list of donut chart items, with an empty state when there is no data.
/// </summary>
public class DonutChartDrawable : IDrawable
{
    #region fields & public members

    private const string FallbackColorLight = "#0D47A1";
    private const string FallbackColorDark = "#90CAF9";
    private const string TextMutedLight = "#9E9E9E";
    private const string TextMutedDark = "#707070";

    /// <summary>
    /// Gets or sets the donut chart items rendered by the drawable.
    /// </summary>
    public List<IDonutChartItem> Statistics { get; set; } = new List<IDonutChartItem>();

    /// <summary>
    /// Gets or sets a value indicating whether the chart is rendered with the dark palette.
    /// </summary>
    public bool IsDarkTheme { get; set; }

    #endregion

    #region interface handlers

    /// <summary>
    /// Draws the donut chart into the given canvas.
    /// </summary>
    /// <param name="canvas">The drawing surface provided by the control.</param>
    /// <param name="dirtyRect">The available drawing bounds.</param>
    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        // The empty state is shown when the list is null or empty, or when every AbsoluteValue is
        // zero or negative.
        if (Statistics == null || Statistics.Count == 0 || Statistics.All(s => s.AbsoluteValue <= 0))
        {
            DrawEmptyState(canvas, dirtyRect);
            return;
        }

        float centerX = dirtyRect.Center.X;
        float centerY = dirtyRect.Center.Y;
        float size = Math.Min(dirtyRect.Width, dirtyRect.Height);

        // In a paired layout (wide and short) the donut would be clamped by height and leave an empty area
        // between itself and the legend. Capping the diameter at roughly the reference width of the hosting
        // layout keeps the donut tight to its legend on any screen.
        if (size > 140f && dirtyRect.Width > 200f && size < 200f)
            size = 140f;
        // The ring is 12% of the size, clamped to 14..20. Size 140 gives 16.8.
        float lineWidth = Math.Clamp(size * 0.12f, 14f, 20f);
        // The ring is inset by 1.1 stroke widths so the half of the stroke outside the radius
        // stays inside the bounds. For size 140: 70 − 18.48 = 51.52.
        float radius = (size / 2f) - (lineWidth * 1.1f);

        // Starts at 12 o'clock. With y pointing down, increasing angles run clockwise.
        double currentAngle = -Math.PI / 2;
        string fallbackColor = Pick(FallbackColorLight, FallbackColorDark);

        foreach (var stat in Statistics)
        {
            // Sweeps come from PercentageValue, not AbsoluteValue. The ring closes only if the
            // percentages sum to 100; a lower sum leaves a gap and a higher one overlaps.
            double percentage = (double)(stat.PercentageValue / 100m);
            if (percentage <= 0) continue;

            double sweepAngle = percentage * 2 * Math.PI;
            double nextAngle = currentAngle + sweepAngle;
            // A null or empty ColorHex falls back to the theme colour.
            string activeColor = !string.IsNullOrEmpty(stat.ColorHex) ? stat.ColorHex : fallbackColor;

            canvas.StrokeColor = Color.FromArgb(activeColor);
            canvas.StrokeSize = lineWidth;
            // Butt caps let adjacent slices meet without rounded ends overlapping.
            canvas.StrokeLineCap = LineCap.Butt;

            using (PathF path = new PathF())
            {
                float startX = centerX + (radius * (float)Math.Cos(currentAngle));
                float startY = centerY + (radius * (float)Math.Sin(currentAngle));
                path.MoveTo(startX, startY);

                // One segment per whole degree of sweep, at least 1. A 25% slice gives 90
                // segments.
                int segments = Math.Max(1, (int)((sweepAngle * 180.0) / Math.PI));
                for (int i = 1; i <= segments; i++)
                {
                    double t = (double)i / segments;
                    double pointAngle = currentAngle + (sweepAngle * t);
                    float px = centerX + (radius * (float)Math.Cos(pointAngle));
                    float py = centerY + (radius * (float)Math.Sin(pointAngle));
                    path.LineTo(px, py);
                }
                canvas.DrawPath(path);
            }

            currentAngle = nextAngle;
        }
    }

    #endregion

    #region private members

    /// <summary>
    /// Draws the empty-data indicator centered in the available area.
    /// </summary>
    /// <param name="canvas">The drawing surface.</param>
    /// <param name="dirtyRect">The available drawing bounds.</param>
    private void DrawEmptyState(ICanvas canvas, RectF dirtyRect)
    {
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

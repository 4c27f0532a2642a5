using System;
using System.Collections.Generic;
using Microsoft.Maui.Graphics;
using ObleVex.Core.Languages;

namespace ObleVex.Core.Graphics.Drawables;

/// <summary>
/// Renders a weekly line chart comparing upload and download byte counts.
/// When there are no entries, an empty-state message is rendered at the center.
/// </summary>
public class LineChartDrawable : IDrawable
{
    #region fields & public members

    private const string BorderLight = "#D9D9D9";
    private const string BorderDark = "#3A3A3A";
    private const string TextMutedLight = "#9E9E9E";
    private const string TextMutedDark = "#707070";
    private const string TextSecondaryLight = "#5C5C5C";
    private const string TextSecondaryDark = "#B0B0B0";

    /// <summary>
    /// Gets or sets the weekly data series as tuples of date label, upload bytes and download bytes.
    /// </summary>
    public List<(string Date, float Upload, float Download)> Entries { get; set; } = new List<(string, float, float)>();

    /// <summary>
    /// Gets or sets the stroke color used to render the upload series.
    /// </summary>
    public string UploadColor { get; set; } = "#00897B";

    /// <summary>
    /// Gets or sets the stroke color used to render the download series.
    /// </summary>
    public string DownloadColor { get; set; } = "#2196F3";

    /// <summary>
    /// Gets or sets a value indicating whether the chart is rendered with the dark palette.
    /// </summary>
    public bool IsDarkTheme { get; set; }

    #endregion

    #region interface handlers

    /// <summary>
    /// Draws the line chart into the given canvas.
    /// </summary>
    /// <param name="canvas">The drawing surface provided by the control.</param>
    /// <param name="dirtyRect">The available drawing bounds.</param>
    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        // Null or empty data shows the empty-state message.
        if (Entries == null || Entries.Count == 0)
        {
            DrawEmptyState(canvas, dirtyRect);
            return;
        }

        // The left padding leaves room for the right-aligned y labels, and the bottom padding for
        // the x labels.
        const float paddingLeft = 33f;
        const float paddingRight = 16f;
        const float paddingTop = 12f;
        const float paddingBottom = 30f;

        var chartW = dirtyRect.Width - paddingLeft - paddingRight;
        var chartH = dirtyRect.Height - paddingTop - paddingBottom;

        // When the rect is too small, nothing is drawn, not even the empty state.
        if (chartW <= 0 || chartH <= 0) return;

        float maxDataValue = 0;
        foreach (var item in Entries)
            maxDataValue = Math.Max(maxDataValue, Math.Max(item.Upload, item.Download));

        // All-zero or negative data falls back to a maximum of 1, which keeps the step and scale
        // non-zero.
        if (maxDataValue <= 0) maxDataValue = 1f;

        // Example: max 3,700 gives target 925, then step 1,000, then niceMax 4,000 with 4
        // gridlines. Max 1,300 gives step 500 and niceMax 1,500 with 3 gridlines. The count always
        // falls between 3 and 6.
        var targetStep = maxDataValue / 4f;
        var niceStep = NiceNumber(targetStep);
        var niceMax = (float)(Math.Ceiling(maxDataValue / niceStep) * niceStep);
        // Rounding absorbs float error in niceMax / niceStep, which is meant to be a whole number.
        int yStepsNum = (int)Math.Round(niceMax / niceStep);

        var count = Entries.Count;
        // With a single entry, its point sits at the left edge.
        var stepX = count > 1 ? chartW / (count - 1) : chartW;
        var chartBottomY = dirtyRect.Height - paddingBottom;

        string borderColorHex = Pick(BorderLight, BorderDark);
        canvas.StrokeColor = Color.FromArgb(borderColorHex);
        canvas.StrokeSize = 1f;
        canvas.DrawLine(paddingLeft, chartBottomY, dirtyRect.Width - paddingRight, chartBottomY);

        // Starts at 1 because the baseline is drawn above. The last line lies at niceMax, the top
        // of the chart area.
        for (int i = 1; i <= yStepsNum; i++)
        {
            float percent = (float)i / yStepsNum;
            float yVal = chartBottomY - (chartH * percent);
            var stepValue = niceStep * i;

            canvas.StrokeColor = Color.FromArgb(borderColorHex);
            canvas.DrawLine(paddingLeft, yVal, dirtyRect.Width - paddingRight, yVal);

            DrawYAxisLabel(canvas, FormatAxisValue(stepValue), paddingLeft - 4f, yVal);
        }

        using var pathUp = new PathF();
        using var pathDown = new PathF();
        bool firstPoint = true;

        for (int index = 0; index < count; index++)
        {
            var item = Entries[index];
            float x = paddingLeft + (index * stepX);
            // Values scale against niceMax, not the raw maximum, so the peak may sit below the top
            // line. Negative values drop into the bottom padding.
            float yUp = chartBottomY - (item.Upload / niceMax) * chartH;
            float yDown = chartBottomY - (item.Download / niceMax) * chartH;

            if (firstPoint)
            {
                pathUp.MoveTo(x, yUp);
                pathDown.MoveTo(x, yDown);
                firstPoint = false;
            }
            else
            {
                pathUp.LineTo(x, yUp);
                pathDown.LineTo(x, yDown);
            }

            // Above 12 entries, only the first, middle and last labels are drawn. For 30 entries
            // these are indices 0, 15 and 29.
            if (count <= 12 || index == 0 || index == count - 1 || index == count / 2)
            {
                DrawXAxisLabel(canvas, item.Date, x, chartBottomY + 15);
            }
        }

        // The fallbacks match the default property colours.
        canvas.StrokeColor = ParseColorSafe(UploadColor, "#00897B");
        canvas.StrokeSize = 2.5f;
        canvas.StrokeLineJoin = LineJoin.Round;
        canvas.DrawPath(pathUp);

        canvas.StrokeColor = ParseColorSafe(DownloadColor, "#2196F3");
        canvas.StrokeSize = 2.5f;
        canvas.StrokeLineJoin = LineJoin.Round;
        canvas.DrawPath(pathDown);
    }

    #endregion

    #region private members

    /// <summary>
    /// Draws a centered X-axis label below the chart area.
    /// </summary>
    /// <param name="canvas">The target drawing surface.</param>
    /// <param name="text">The label string to paint.</param>
    /// <param name="x">The horizontal anchor coordinate.</param>
    /// <param name="y">The vertical top boundary coordinate.</param>
    private void DrawXAxisLabel(ICanvas canvas, string text, float x, float y)
    {
        canvas.FontColor = Color.FromArgb(Pick(TextSecondaryLight, TextSecondaryDark));
        canvas.FontSize = 10f;
        canvas.DrawString(text, x, y, HorizontalAlignment.Center);
    }

    /// <summary>
    /// Draws a right-aligned Y-axis label left of the chart area.
    /// </summary>
    /// <param name="canvas">The target drawing surface.</param>
    /// <param name="text">The label string to paint.</param>
    /// <param name="x">The horizontal right boundary coordinate.</param>
    /// <param name="y">The vertical axis coordinate.</param>
    private void DrawYAxisLabel(ICanvas canvas, string text, float x, float y)
    {
        canvas.FontColor = Color.FromArgb(Pick(TextMutedLight, TextMutedDark));
        canvas.FontSize = 9f;
        canvas.DrawString(text, x, y, HorizontalAlignment.Right);
    }

    /// <summary>
    /// Resolves a 1-2-5-10 pattern step value that divides the space into four evenly spaced intervals.
    /// </summary>
    /// <param name="value">The calculated theoretical grid step linear value.</param>
    /// <returns>A clean human-readable grid step value.</returns>
    private float NiceNumber(float value)
    {
        if (value <= 0) return 1f;

        // Example: 925 gives exponent 2 and fraction 9.25, which becomes 10, so the step is 1,000.
        // A fraction of 3.25 becomes 5.
        var exp = (float)Math.Floor(Math.Log10(value));
        var baseFraction = value / (float)Math.Pow(10, exp);

        float niceBase = baseFraction < 1.5f ? 1f : baseFraction < 3f ? 2f : baseFraction < 7f ? 5f : 10f;
        return niceBase * (float)Math.Pow(10, exp);
    }

    /// <summary>
    /// Converts a float byte coordinate to a compact human-readable string label.
    /// </summary>
    /// <param name="value">The numeric grid coordinate to format.</param>
    /// <returns>A compact abbreviated metric string (e.g. "1K+", "3M+", "4B+").</returns>
    private string FormatAxisValue(float value) => FormatAxisValue((long)value);

    /// <summary>
    /// Converts a long byte count to a compact human-readable decimal metric string.
    /// </summary>
    /// <param name="count">The numeric byte count to format.</param>
    /// <returns>A compact abbreviated metric string (e.g. "1K+", "3M+", "4B+").</returns>
    private string FormatAxisValue(long count)
    {
        // Integer division truncates: 1,500 → "1K+" and 2,500,000 → "2M+". The "+" marks the
        // dropped remainder.
        return count switch
        {
            < 1000 => count.ToString(),
            < 1000000 => $"{count / 1000}K+",
            < 1000000000 => $"{count / 1000000}M+",
            _ => $"{count / 1000000000}B+"
        };
    }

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
    /// Parses a hex color safely and falls back to a default tint if the value is null or invalid.
    /// </summary>
    /// <param name="hexColor">The hex tint string to parse.</param>
    /// <param name="fallbackHex">The fallback hex tint used on parse error.</param>
    /// <returns>A valid <see cref="Color"/> instance.</returns>
    private Color ParseColorSafe(string? hexColor, string fallbackHex)
    {
        // Any parse exception returns the fallback colour.
        try
        {
            if (string.IsNullOrWhiteSpace(hexColor))
                return Color.FromArgb(fallbackHex);

            return Color.FromArgb(hexColor);
        }
        catch
        {
            return Color.FromArgb(fallbackHex);
        }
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

using System;
using Microsoft.Maui.Graphics;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;

namespace ObleVex.Core.Graphics.Extensions;

/// <summary>
/// Renders a circular progress ring with a neutral track, progress arc and percent label.
/// </summary>
public class CircularProgressDrawable : IDrawable
{
    #region fields & public members

    private const string LogCtx = "CircularProgressDrawable";

    /// <summary>
    /// Gets or sets the completion percentage represented by the ring.
    /// </summary>
    public double Progress { get; set; } = 0.0;

    /// <summary>
    /// Gets or sets the color used for the progress arc and percentage text.
    /// </summary>
    public Color RingColor { get; set; } = Colors.DarkGreen;

    #endregion

    #region private members

    /// <summary>
    /// Tracks whether a drawing error has already been reported to the tracer.
    /// </summary>
    private bool _hasLoggedError;

    #endregion


    #region interface handlers

    /// <summary>
    /// Draws the progress ring and percentage label into the given canvas.
    /// </summary>
    /// <param name="canvas">The drawing surface provided by the control.</param>
    /// <param name="dirtyRect">The available drawing bounds.</param>
    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        // Any drawing exception is swallowed here, since Draw runs on every frame and must not
        // throw.
        try
        {
            if (dirtyRect.Width <= 0 || dirtyRect.Height <= 0)
                return;

            float strokeThickness = 3f;
            // Twice the stroke is taken off the smaller side so the stroke, centred on the
            // outline, stays inside. Example: 60×40 gives diameter 34 at x 13, y 3.
            float diameter = Math.Min(dirtyRect.Width, dirtyRect.Height) - (strokeThickness * 2);
            float x = (dirtyRect.Width - diameter) / 2f;
            float y = (dirtyRect.Height - diameter) / 2f;

            canvas.StrokeColor = Color.FromArgb("#F0F0F0");
            canvas.StrokeSize = strokeThickness;
            canvas.DrawEllipse(x, y, diameter, diameter);

            // Progress is used as a fraction: 0.25 sweeps 90° and reads 25%. At zero or below only
            // the track is drawn, with no label.
            if (Progress > 0)
            {
                canvas.StrokeColor = RingColor;
                canvas.StrokeSize = strokeThickness;
                canvas.StrokeLineCap = LineCap.Round;

                float startAngle = 90f;
                float sweepAngle = (float)(Progress * 360.0);
                // The arc runs from 90° to 90° minus the sweep, drawn clockwise; 0.25 ends at 0°.
                float endAngle = startAngle - sweepAngle;

                // A full sweep would make the end angle coincide with the start, so a complete
                // ring is drawn as an ellipse.
                if (Progress >= 1.0)
                    canvas.DrawEllipse(x, y, diameter, diameter);
                else if (!float.IsNaN(endAngle) && !float.IsInfinity(endAngle))
                    canvas.DrawArc(x, y, diameter, diameter, startAngle, endAngle, true, false);

                // The label is clamped, so values above 1 still read 100%.
                int percent = (int)Math.Round((Math.Clamp(Progress, 0.0, 1.0) * 100.0));
                canvas.FontColor = RingColor;
                // Font size follows the ring at 28% of its diameter, never below 8.
                canvas.FontSize = Math.Max(8f, diameter * 0.28f);
                canvas.DrawString($"{percent}%", dirtyRect, HorizontalAlignment.Center, VerticalAlignment.Center);
            }

            // Cleared after a good frame so a later failure is logged again; until then repeated
            // faults log only once.
            _hasLoggedError = false; // Reset have been logged on frame success
        }
        catch (Exception ex)
        {
            if (!_hasLoggedError)
            {
                Tracer.Log(LogLevel.Error, LogCategory.UI, LogCtx, "Draw Fault: " + ex.Message);
                _hasLoggedError = true;
            }
        }
    }
    #endregion
}

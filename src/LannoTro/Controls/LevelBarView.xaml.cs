/*
 * Draws one row of a level list: a bar whose width is a fraction of its host and whose right end
 * comes to a point, plus a pointer-shaped marker that is shown only for the current level. The
 * constructor, every bindable property change and the bar host's SizeChanged all lead into Apply.
 * Apply pushes text, font sizes, colors and scale into the named XAML elements and the shared
 * BarDrawable, then sizes the bar in pixels once the host has a width. ApplyMarkerShape rebuilds
 * the marker outline, from Apply and from the marker host's own SizeChanged, because that geometry
 * needs the measured marker size. All sizes are base constants multiplied by UiScale clamped to
 * 0.1–1.0.
 */
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace LannoTro.Controls;

public partial class LevelBarView : ContentView
{
    /// <summary>
    /// Holds the colors and scale that Apply sets, and Draw reads them on every invalidate; being
    /// nested lets it use the outer class's private constants.
    /// </summary>
    private sealed class BarDrawable : IDrawable
    {
        public Color Fill { get; set; } = Colors.Gray;
        public Color Stroke { get; set; } = Colors.Gray;
        public double Scale { get; set; } = 1;

        /// <summary>
        /// Builds one closed path with flat top and bottom, quadratic-rounded left corners and a
        /// pointed right end at mid-height; for example a 200x54 rect at scale 1 gives sx0=0.75,
        /// sx1=199.25, right=179.25 and the tip at (199.25, 27).
        /// </summary>
        public void Draw(ICanvas canvas, RectF dirtyRect)
        {
            float width = dirtyRect.Width;
            float height = dirtyRect.Height;

            // Before layout or when collapsed there is no area, and drawing would produce negative
            // coordinates.
            if (width <= 0 || height <= 0)
                return;

            // Uses the same clamp as Apply so the drawn shape matches the laid-out sizes even if
            // Scale is set out of range.
            float scale = (float)Math.Clamp(Scale, 0.1, 1.0);

            // Inset by stroke so outer edge stays inside the 1.5px stroke.
            float sx0 = (float)StrokeInset;
            float sx1 = width - (float)StrokeInset;
            float sy0 = (float)StrokeInset;
            float sy1 = height - (float)StrokeInset;

            float corner = (float)BaseCornerRadius * scale;
            float tipDepth = (float)BaseTipDepth * scale;
            float right = sx1 - tipDepth;
            // Insets are symmetric, so height/2 equals the midpoint of sy0 and sy1.
            float mid = height / 2f;

            PathF path = new PathF();
            path.MoveTo(sx0 + corner, sy0);          // Top-left, after corner

            path.LineTo(right, sy0);                 // Top flat edge
            path.LineTo(sx1, mid);                   // Right diagonal tip
            path.LineTo(right, sy1);                 // Lower diagonal
            path.LineTo(sx0 + corner, sy1);          // Bottom flat edge
            path.QuadTo(sx0, sy1, sx0, sy1 - corner);// Bottom-left corner
            path.LineTo(sx0, sy0 + corner);          // Left edge
            path.QuadTo(sx0, sy0, sx0 + corner, sy0);// Top-left corner
            path.Close();

            // Fill goes first and the stroke is drawn over it, so the outline is not covered by
            // the fill.
            canvas.FillColor = Fill;
            canvas.FillPath(path);

            canvas.StrokeColor = Stroke;
            // The stroke width is twice StrokeInset, so half the stroke lies inside the inset
            // border; change both together or the outline is clipped at the canvas edge.
            canvas.StrokeSize = 1.5f;
            canvas.StrokeLineJoin = LineJoin.Round;
            canvas.DrawPath(path);
        }
    }

    /// <summary>
    /// Sizes at UiScale 1, in device-independent units, and every use multiplies them by the
    /// clamped scale.
    /// </summary>
    private const double BaseRowHeight = 54;
    private const double BaseTipDepth = 20;
    private const double BaseCornerRadius = 9;
    private const double StrokeInset = 0.75;
    private const double BaseMinBarWidth = 96;
    private const double BaseMarkerColumn = 64;
    private const double BaseMarkerHeight = 34;
    private const double BaseMarkerTip = 10;
    private const double BaseMarkerRadius = 8;

    /// <summary>
    /// One instance is assigned to the GraphicsView in the constructor; Apply mutates it and then
    /// invalidates instead of replacing it.
    /// </summary>
    private readonly BarDrawable _barDrawable = new BarDrawable();
    /// <summary>
    /// Each property's change callback reruns the whole Apply, so setting several properties
    /// recomputes the layout once per property.
    /// </summary>
    public static readonly BindableProperty LevelNameProperty =
        BindableProperty.Create(nameof(LevelName), typeof(string), typeof(LevelBarView), string.Empty,
            propertyChanged: (b, _, __) => ((LevelBarView)b).Apply());

    public static readonly BindableProperty SizeTextProperty =
        BindableProperty.Create(nameof(SizeText), typeof(string), typeof(LevelBarView), string.Empty,
            propertyChanged: (b, _, __) => ((LevelBarView)b).Apply());

    public static readonly BindableProperty BarFillProperty =
        BindableProperty.Create(nameof(BarFill), typeof(Color), typeof(LevelBarView), Colors.Gray,
            propertyChanged: (b, _, __) => ((LevelBarView)b).Apply());

    public static readonly BindableProperty BarStrokeProperty =
        BindableProperty.Create(nameof(BarStroke), typeof(Color), typeof(LevelBarView), Colors.Gray,
            propertyChanged: (b, _, __) => ((LevelBarView)b).Apply());

    public static readonly BindableProperty BarTextColorProperty =
        BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(LevelBarView), Colors.Black,
            propertyChanged: (b, _, __) => ((LevelBarView)b).Apply());

    public static readonly BindableProperty WidthFractionProperty =
        BindableProperty.Create(nameof(WidthFraction), typeof(double), typeof(LevelBarView), 1d,
            propertyChanged: (b, _, __) => ((LevelBarView)b).Apply());

    public static readonly BindableProperty IsCurrentProperty =
        BindableProperty.Create(nameof(IsCurrent), typeof(bool), typeof(LevelBarView), false,
            propertyChanged: (b, _, __) => ((LevelBarView)b).Apply());

    public static readonly BindableProperty UiScaleProperty =
        BindableProperty.Create(nameof(UiScale), typeof(double), typeof(LevelBarView), 1d,
            propertyChanged: (b, _, __) => ((LevelBarView)b).Apply());

    public static readonly BindableProperty MarkerTextProperty =
        BindableProperty.Create(nameof(MarkerText), typeof(string), typeof(LevelBarView), string.Empty,
            propertyChanged: (b, _, __) => ((LevelBarView)b).Apply());

    public string LevelName { get => (string)GetValue(LevelNameProperty); set => SetValue(LevelNameProperty, value); }
    public string SizeText { get => (string)GetValue(SizeTextProperty); set => SetValue(SizeTextProperty, value); }
    public Color BarFill { get => (Color)GetValue(BarFillProperty); set => SetValue(BarFillProperty, value); }
    public Color BarStroke { get => (Color)GetValue(BarStrokeProperty); set => SetValue(BarStrokeProperty, value); }
    public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
    public double WidthFraction { get => (double)GetValue(WidthFractionProperty); set => SetValue(WidthFractionProperty, value); }
    public bool IsCurrent { get => (bool)GetValue(IsCurrentProperty); set => SetValue(IsCurrentProperty, value); }
    public double UiScale { get => (double)GetValue(UiScaleProperty); set => SetValue(UiScaleProperty, value); }
    public string MarkerText { get => (string)GetValue(MarkerTextProperty); set => SetValue(MarkerTextProperty, value); }

    /// <summary>
    /// InitializeComponent must run first so the named elements exist; this first Apply sets text
    /// and colors, then returns at the width check because the host is not measured yet.
    /// </summary>
    public LevelBarView()
    {
        InitializeComponent();

        BarGraphics.Drawable = _barDrawable;
        Apply();
    }

    /// <summary>
    /// The bar's pixel width depends on the host width, so a host resize needs the full Apply.
    /// </summary>
    void OnBarHostSizeChanged(object sender, EventArgs e) => Apply();
    /// <summary>
    /// A marker resize only changes its outline, so only the geometry is rebuilt.
    /// </summary>
    void OnMarkerHostSizeChanged(object sender, EventArgs e) => ApplyMarkerShape();

    private void Apply()
    {
        double scale = Math.Clamp(UiScale, 0.1, 1.0);
        double rowHeight = BaseRowHeight * scale;

        NameLabel.Text = LevelName;
        SizeLabel.Text = SizeText;
        // The current level's name is one point larger before scaling.
        NameLabel.FontSize = (IsCurrent ? 16 : 15) * scale;
        SizeLabel.FontSize = 12.5 * scale;
        NameLabel.TextColor = BarTextColor;
        SizeLabel.TextColor = BarTextColor;
        // The right padding (22) is wider than the tip depth (20), so the text stays clear of the
        // pointed end at any scale.
        BarTextHost.Padding = new Thickness(14 * scale, 0, 22 * scale, 0);

        MarkerLabel.Text = MarkerText;
        MarkerLabel.FontSize = 12 * scale;
        // The left margin equals the marker's tip depth, so the text starts past the marker's
        // pointed left end.
        MarkerLabel.Margin = new Thickness(BaseMarkerTip * scale, 0, 0, 0);
        MarkerHost.HeightRequest = BaseMarkerHeight * scale;
        MarkerHost.IsVisible = IsCurrent;
        // Column 1 holds the marker; its fixed width scales with the row.
        RowRoot.ColumnDefinitions[1].Width = new GridLength(BaseMarkerColumn * scale);
        RowRoot.HeightRequest = rowHeight;

        _barDrawable.Fill = BarFill;
        _barDrawable.Stroke = BarStroke;
        _barDrawable.Scale = scale;

        ApplyMarkerShape();

        // The bar can't size itself: the bar host spans the full width,
        // but the width we want to draw is `hostWidth * fraction`,
        // which means the inner content has to be sized in absolute pixels.
        // Wait for the host to measure before computing pixels.
        double hostWidth = BarHost.Width;
        if (hostWidth <= 0) return; // first build pass; SizeChanged will retrigger.

        // NaN or infinity fall back to a full-width bar, and other values are clamped to 0–1.
        double fraction = double.IsFinite(WidthFraction) ? Math.Clamp(WidthFraction, 0.0, 1.0) : 1.0;
        // Example at scale 1: a host of 300 with fraction 0.2 gives round(60)=60, raised to the 96
        // minimum; a host of 80 then caps that 96 to 80 on the next line.
        double pixelWidth = Math.Max(BaseMinBarWidth * scale, Math.Round(hostWidth * fraction));
        if (pixelWidth > hostWidth)
            pixelWidth = hostWidth;

        // The shape host and the text host get the same width, so the labels stay over the drawn
        // bar.
        BarShapeHost.WidthRequest = pixelWidth;
        BarTextHost.WidthRequest = pixelWidth;

        // Forces Draw to run with the new colors and scale even when the pixel width did not
        // change.
        BarGraphics.Invalidate();
        ScheduleRedraw();
    }

    /// <summary>
    /// Builds the marker as a left-pointing tag; for example at 64x34 and scale 1 it runs from
    /// (0,17) to (10,0) to (56,0), curves to (64,8), goes down to (64,26), curves to (56,34), goes
    /// to (10,34) and closes back to (0,17).
    /// </summary>
    private void ApplyMarkerShape()
    {
        double markerWidth = MarkerHost.Width;
        double markerHeight = MarkerHost.Height;
        // Before measurement there is nothing to shape; the marker host's SizeChanged calls back
        // once a size exists.
        if (markerWidth <= 0 || markerHeight <= 0)
            return;

        double scale = Math.Clamp(UiScale, 0.1, 1.0);
        double markerTip = BaseMarkerTip * scale;
        double markerCorner = BaseMarkerRadius * scale;
        // IsClosed supplies the final edge from (markerTip, markerHeight) back to the start point.
        var figure = new PathFigure
        {
            StartPoint = new Point(0, markerHeight / 2),
            IsClosed = true,
            IsFilled = true
        };
        figure.Segments.Add(new LineSegment(new Point(markerTip, 0)));
        figure.Segments.Add(new LineSegment(new Point(markerWidth - markerCorner, 0)));
        figure.Segments.Add(new QuadraticBezierSegment(
            new Point(markerWidth, 0),
            new Point(markerWidth, markerCorner)));
        figure.Segments.Add(new LineSegment(new Point(markerWidth, markerHeight - markerCorner)));
        figure.Segments.Add(new QuadraticBezierSegment(
            new Point(markerWidth, markerHeight),
            new Point(markerWidth - markerCorner, markerHeight)));
        figure.Segments.Add(new LineSegment(new Point(markerTip, markerHeight)));
        var geometry = new PathGeometry();
        geometry.Figures.Add(figure);
        MarkerShape.Data = geometry;
    }

    void ScheduleRedraw()
    {
    }
}

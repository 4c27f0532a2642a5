// Stand-in for Microsoft.Maui.Controls.Shapes: shape views (RoundRectangle, Ellipse, Path) and
// path geometry, with a path-markup reader for PathFigureCollectionConverter (M, L, H, V, C, Q, Z).
using System.Collections.ObjectModel;
using System.Globalization;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls.Shapes
{
    public abstract partial class Shape : View, IShape { }

    public partial class RoundRectangle : Shape
    {
        public static readonly BindableProperty CornerRadiusProperty = Bp.Create<RoundRectangle, CornerRadius>(nameof(CornerRadius));

        public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }

    public partial class Ellipse : Shape { }

    public partial class Path : Shape
    {
        public static readonly BindableProperty DataProperty = Bp.Create<Path, Geometry>(nameof(Data));

        public Geometry Data { get => (Geometry)GetValue(DataProperty); set => SetValue(DataProperty, value); }
    }

    public abstract partial class Geometry : BindableObject { }

    public partial class PathGeometry : Geometry
    {
        public PathFigureCollection Figures { get; set; } = new PathFigureCollection();
    }

    public sealed partial class PathFigureCollection : ObservableCollection<PathFigure> { }

    public sealed partial class PathSegmentCollection : ObservableCollection<PathSegment> { }

    public sealed partial class PathFigure : BindableObject
    {
        public Point StartPoint { get; set; }
        public bool IsClosed { get; set; }
        public bool IsFilled { get; set; } = true;
        public PathSegmentCollection Segments { get; set; } = new PathSegmentCollection();
    }

    public abstract partial class PathSegment : BindableObject { }

    public partial class LineSegment : PathSegment
    {
        public LineSegment(Point point) => Point = point;
        public Point Point { get; set; }
    }

    public partial class QuadraticBezierSegment : PathSegment
    {
        public QuadraticBezierSegment(Point point1, Point point2)
        {
            Point1 = point1; Point2 = point2;
        }

        public Point Point1 { get; set; }
        public Point Point2 { get; set; }
    }

    public partial class BezierSegment : PathSegment
    {
        public BezierSegment(Point point1, Point point2, Point point3)
        {
            Point1 = point1; Point2 = point2; Point3 = point3;
        }

        public Point Point1 { get; set; }
        public Point Point2 { get; set; }
        public Point Point3 { get; set; }
    }

    /// <summary>Reads path markup ("M 0,18 L 28,18 L 28,0 Z") into figures.</summary>
    public partial class PathFigureCollectionConverter
    {
        /// <summary>
        /// This method is all the class offers: unlike MAUI's converter, it is no TypeConverter, so
        /// it has no CanConvertFrom or ConvertFrom.
        /// </summary>
        public object ConvertFromInvariantString(string value)
        {
            var figures = new PathFigureCollection();
            var tokens = System.Text.RegularExpressions.Regex.Matches(value ?? "", @"[A-Za-z]|-?[0-9]*\.?[0-9]+(?:[eE][-+]?[0-9]+)?")
                .Select(m => m.Value).ToList();
            int i = 0;
            char command = 'M';
            var current = new Point();
            PathFigure figure = null;
            double Next() => double.Parse(tokens[i++], CultureInfo.InvariantCulture);
            Point NextPoint(bool relative)
            {
                var p = new Point(Next(), Next());
                return relative ? new Point(current.X + p.X, current.Y + p.Y) : p;
            }

            while (i < tokens.Count)
            {
                if (char.IsLetter(tokens[i][0]))
                    command = tokens[i++][0];
                bool rel = char.IsLower(command);
                switch (char.ToUpperInvariant(command))
                {
                    case 'M':
                        current = NextPoint(rel);
                        figure = new PathFigure { StartPoint = current };
                        figures.Add(figure);
                        command = rel ? 'l' : 'L';
                        break;
                    case 'L':
                        current = NextPoint(rel);
                        figure?.Segments.Add(new LineSegment(current));
                        break;
                    case 'H':
                        current = new Point(rel ? current.X + Next() : Next(), current.Y);
                        figure?.Segments.Add(new LineSegment(current));
                        break;
                    case 'V':
                        current = new Point(current.X, rel ? current.Y + Next() : Next());
                        figure?.Segments.Add(new LineSegment(current));
                        break;
                    case 'Q':
                    {
                        var c = NextPoint(rel);
                        current = NextPoint(rel);
                        figure?.Segments.Add(new QuadraticBezierSegment(c, current));
                        break;
                    }
                    case 'C':
                    {
                        var c1 = NextPoint(rel);
                        var c2 = NextPoint(rel);
                        current = NextPoint(rel);
                        figure?.Segments.Add(new BezierSegment(c1, c2, current));
                        break;
                    }
                    case 'Z':
                        if (figure != null)
                        {
                            figure.IsClosed = true;
                            current = figure.StartPoint;
                        }
                        break;
                    // Commands other than M, L, H, V, Q, C and Z throw FormatException here, such
                    // as S, T, A and the F fill-rule prefix; MAUI's converter also reads smooth
                    // curves, arcs and the fill rule.
                    default:
                        throw new FormatException($"Unsupported path command '{command}'");
                }
            }
            return figures;
        }
    }
}

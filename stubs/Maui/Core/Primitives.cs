// Stand-in for Microsoft.Maui (Core): the plain value types and enums the app uses
// (Thickness, CornerRadius, GridLength, Easing, text/layout enums, Flex layout enums).
namespace Microsoft.Maui
{
    public partial struct Thickness : IEquatable<Thickness>
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }

        public double HorizontalThickness => Left + Right;
        public double VerticalThickness => Top + Bottom;

        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
        public bool Equals(Thickness other) => Left == other.Left && Top == other.Top && Right == other.Right && Bottom == other.Bottom;
        public override bool Equals(object obj) => obj is Thickness t && Equals(t);
        public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
        public override string ToString() => $"{Left},{Top},{Right},{Bottom}";
    }

    public partial struct CornerRadius
    {
        public double TopLeft { get; }
        public double TopRight { get; }
        public double BottomLeft { get; }
        public double BottomRight { get; }

        public CornerRadius(double uniformRadius) : this(uniformRadius, uniformRadius, uniformRadius, uniformRadius) { }
        public CornerRadius(double topLeft, double topRight, double bottomLeft, double bottomRight)
        {
            TopLeft = topLeft; TopRight = topRight; BottomLeft = bottomLeft; BottomRight = bottomRight;
        }

        public static implicit operator CornerRadius(double uniformRadius) => new CornerRadius(uniformRadius);
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public partial struct GridLength
    {
        public double Value { get; }
        public GridUnitType GridUnitType { get; }

        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        /// <summary>
        /// Value is stored unchecked here, whereas MAUI's GridLength throws ArgumentException for a
        /// negative or NaN value.
        /// </summary>
        public GridLength(double value, GridUnitType type)
        {
            Value = value; GridUnitType = type;
        }

        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
        public static GridLength Star => new GridLength(1, GridUnitType.Star);
    }

    /// <summary>An easing curve: maps the animation's progress (0..1) to the eased progress.</summary>
    public partial class Easing
    {
        readonly Func<double, double> _easingFunc;

        /// <summary>
        /// A null function is kept here and fails only when Ease runs, whereas MAUI's Easing
        /// constructor throws ArgumentNullException.
        /// </summary>
        public Easing(Func<double, double> easingFunc) => _easingFunc = easingFunc;

        public double Ease(double v) => _easingFunc(v);

        public static readonly Easing Linear = new Easing(x => x);
        public static readonly Easing SinOut = new Easing(x => Math.Sin(x * Math.PI * 0.5));
        public static readonly Easing SinIn = new Easing(x => 1.0 - Math.Cos(x * Math.PI * 0.5));
        public static readonly Easing SinInOut = new Easing(x => -Math.Cos(Math.PI * x) / 2.0 + 0.5);
        public static readonly Easing CubicOut = new Easing(x => Math.Pow(x - 1.0, 3.0) + 1.0);
        public static readonly Easing CubicInOut = new Easing(x => x < 0.5 ? Math.Pow(x * 2.0, 3.0) / 2.0 : (Math.Pow((x - 1) * 2.0, 3.0) + 2.0) / 2.0);
    }

    public enum Aspect { AspectFit, AspectFill, Fill, Center }
    public enum TextAlignment { Start, Center, End, Justify }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
}

namespace Microsoft.Maui.Layouts
{
    public enum FlexDirection { Row, RowReverse, Column, ColumnReverse }
    public enum FlexWrap { NoWrap, Wrap, Reverse }
}

namespace Microsoft.Maui.Animations
{
    /// <summary>Namespace placeholder: the app names this namespace in a using.</summary>
    public partial interface IAnimationManager { }
}

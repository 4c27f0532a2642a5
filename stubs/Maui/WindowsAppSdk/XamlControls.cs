// Stand-in for WinUI 3 (Windows App SDK): Microsoft.UI.Xaml.Controls Control, TextBox, ComboBox and ScrollViewer's
// attached settings, Microsoft.UI.Xaml.Media brushes, Microsoft.UI.Colors and Windows.UI.Color: the native views
// the Windows handlers restyle. Plain objects holding what is set on them.
namespace Microsoft.UI.Xaml.Controls
{
    using Microsoft.UI.Xaml.Media;

    public partial class Control : FrameworkElement
    {
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public Thickness Padding { get; set; }
    }

    public partial class TextBox : Control { }

    // In WinUI a ComboBox is a Selector (an ItemsControl); the handlers only restyle it as a Control.
    public partial class ComboBox : Control { }

    public enum ScrollBarVisibility
    {
        Disabled,
        Auto,
        Hidden,
        Visible
    }

    public enum ScrollMode
    {
        Disabled,
        Enabled,
        Auto
    }

    public partial class ScrollViewer : Control
    {
        public static void SetVerticalScrollBarVisibility(DependencyObject element, ScrollBarVisibility verticalScrollBarVisibility) =>
            element.AttachedValues["ScrollViewer.VerticalScrollBarVisibility"] = verticalScrollBarVisibility;

        public static void SetVerticalScrollMode(DependencyObject element, ScrollMode verticalScrollMode) =>
            element.AttachedValues["ScrollViewer.VerticalScrollMode"] = verticalScrollMode;
    }
}

namespace Microsoft.UI.Xaml.Media
{
    public partial class Brush : DependencyObject { }

    public partial class SolidColorBrush : Brush
    {
        public SolidColorBrush(global::Windows.UI.Color color) => Color = color;

        public global::Windows.UI.Color Color { get; set; }
    }
}

namespace Microsoft.UI
{
    public static partial class Colors
    {
        public static global::Windows.UI.Color Transparent => new() { A = 0, R = 255, G = 255, B = 255 };
    }
}

namespace Windows.UI
{
    public partial struct Color
    {
        public byte A;
        public byte R;
        public byte G;
        public byte B;
    }
}

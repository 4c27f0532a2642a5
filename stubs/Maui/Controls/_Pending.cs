// Temporary: stand-ins owned by the Essentials / Windows App SDK helpers, defined here only until their
// work lands on main (then this file is deleted).
namespace Microsoft.Maui.ApplicationModel
{
    public enum AppTheme { Unspecified, Light, Dark }
}

namespace Microsoft.UI.Xaml
{
    public partial class Window { }
}

namespace Microsoft.UI.Xaml.Controls
{
    public partial class TextBox { }
    public partial class ComboBox { }
}

namespace Windows.UI
{
    public partial struct Color
    {
        public byte A, R, G, B;
        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
    }
}

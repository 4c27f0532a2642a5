// Stand-in for C#/WinRT (CsWinRT): WinRT.Interop.WindowNative / InitializeWithWindow.
using Microsoft.UI.Xaml;

namespace WinRT.Interop
{
    public static partial class WindowNative
    {
        public static IntPtr GetWindowHandle(object target) =>
            target is Window window ? window.Handle : throw new ArgumentException("Not a window.", nameof(target));
    }

    public static partial class InitializeWithWindow
    {
        // Gives a picker its owner window; with no native dialog here there is nothing to attach it to.
        public static void Initialize(object target, IntPtr hwnd) { }
    }
}

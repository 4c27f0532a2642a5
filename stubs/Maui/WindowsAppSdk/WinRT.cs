// Stand-in for C#/WinRT (CsWinRT): WinRT.Interop.WindowNative / InitializeWithWindow, the WinRT type attributes, and
// the per-app type-details class its source generator emits (named by TagStatisticsView's copied generated code).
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

namespace WinRT
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct | AttributeTargets.Delegate)]
    public sealed partial class WinRTRuntimeClassNameAttribute : Attribute
    {
        public WinRTRuntimeClassNameAttribute(string runtimeClassName) => RuntimeClassName = runtimeClassName;

        public string RuntimeClassName { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public sealed partial class WinRTExposedTypeAttribute : Attribute
    {
        public WinRTExposedTypeAttribute(Type winrtExposedTypeDetails) => WinRTExposedTypeDetails = winrtExposedTypeDetails;

        public Type WinRTExposedTypeDetails { get; }
    }
}

namespace WinRT.LannoTroVtableClasses
{
    public sealed partial class LannoTro_Views_CouponViewWinRTTypeDetails { }
}

// Stand-in for WinUI 3 (Windows App SDK): Microsoft.UI.Xaml Window, DependencyObject, UIElement, FrameworkElement,
// ResourceDictionary, Thickness and FocusState. Plain objects holding their values; nothing is drawn. The pointer
// and key events are there to be subscribed to: no pointer or keyboard raises them here.
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Input;

namespace Microsoft.UI.Xaml;

public partial class Window
{
    private static int _lastHandle;

    /// <summary>Stands in for the native window handle (HWND).</summary>
    internal IntPtr Handle { get; } = new(Interlocked.Increment(ref _lastHandle));

    public UIElement Content { get; set; }

    public DispatcherQueue DispatcherQueue => DispatcherQueue.UiThread;
}

public partial class DependencyObject
{
    /// <summary>Attached property values set on this object by other types (e.g. ScrollViewer), by name.</summary>
    internal Dictionary<string, object> AttachedValues { get; } = new();

    public DispatcherQueue DispatcherQueue => DispatcherQueue.UiThread;
}

public enum FocusState
{
    Unfocused,
    Pointer,
    Keyboard,
    Programmatic
}

public partial class UIElement : DependencyObject
{
#pragma warning disable CS0067 // subscribed to by the app; raised by no input device here
    public event PointerEventHandler PointerMoved;
    public event PointerEventHandler PointerWheelChanged;
    public event PointerEventHandler PointerPressed;
    public event PointerEventHandler PointerReleased;
    public event PointerEventHandler PointerCanceled;
    public event PointerEventHandler PointerCaptureLost;
    public event KeyEventHandler KeyDown;
#pragma warning restore CS0067

    public FocusState FocusState { get; private set; }

    public bool Focus(FocusState value)
    {
        FocusState = value;
        return true;
    }
}

public partial class ResourceDictionary : Dictionary<object, object> { }

public partial class FrameworkElement : UIElement
{
    public ResourceDictionary Resources { get; set; } = new();
}

public partial struct Thickness
{
    public Thickness(double uniformLength) => Left = Top = Right = Bottom = uniformLength;

    public double Left { get; set; }
    public double Top { get; set; }
    public double Right { get; set; }
    public double Bottom { get; set; }
}

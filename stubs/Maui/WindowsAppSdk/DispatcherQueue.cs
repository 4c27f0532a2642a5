// Stand-in for the Windows App SDK: Microsoft.UI.Dispatching.DispatcherQueue (the UI thread's work queue).
// Work goes to the main thread as MainThread sees it: the host's loop, or the caller when the host owns none.
using Microsoft.Maui.ApplicationModel;

namespace Microsoft.UI.Dispatching;

public delegate void DispatcherQueueHandler();

public partial class DispatcherQueue
{
    /// <summary>The one UI thread's queue: every window and element shares it.</summary>
    internal static DispatcherQueue UiThread { get; } = new();

    /// <summary>
    /// Always true; WinUI gives false once the queue has shut down.
    /// </summary>
    public bool TryEnqueue(DispatcherQueueHandler callback)
    {
        MainThread.BeginInvokeOnMainThread(() => callback());
        return true;
    }
}

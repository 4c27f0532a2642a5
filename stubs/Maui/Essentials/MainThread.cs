// Stand-in for Microsoft.Maui.Essentials: MainThread (Microsoft.Maui.ApplicationModel).
// Work runs on the caller. When the host hands over the loop it owns (UseLoop, called on the loop's
// thread), that thread is the main thread and work asked for from any other thread is posted to it.
namespace Microsoft.Maui.ApplicationModel;

public static partial class MainThread
{
    private static SynchronizationContext _loop;
    private static int _loopThreadId;

    /// <summary>Called by the host on the thread that runs its loop: from then on that thread is the main thread.</summary>
    public static void UseLoop(SynchronizationContext loop)
    {
        _loop = loop;
        _loopThreadId = Environment.CurrentManagedThreadId;
    }

    public static bool IsMainThread => _loop == null || Environment.CurrentManagedThreadId == _loopThreadId;

    public static void BeginInvokeOnMainThread(Action action)
    {
        if (IsMainThread)
            action();
        else
            _loop.Post(_ => action(), null);
    }

    public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) =>
        InvokeOnMainThreadAsync(async () => { await funcTask(); return true; });

    public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
    {
        if (IsMainThread)
            return funcTask();

        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        _loop.Post(async _ =>
        {
            try { done.SetResult(await funcTask()); }
            catch (Exception ex) { done.SetException(ex); }
        }, null);
        return done.Task;
    }
}

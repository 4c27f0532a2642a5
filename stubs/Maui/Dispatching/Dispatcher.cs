// Stand-in for Microsoft.Maui.Dispatching: a dispatcher that runs work on the caller (there is no UI thread
// to post to), delayed work after its delay, and timers that really tick (System.Threading.Timer).
namespace Microsoft.Maui.Dispatching
{
    public partial interface IDispatcher
    {
        bool Dispatch(Action action);
        bool DispatchDelayed(TimeSpan delay, Action action);
        IDispatcherTimer CreateTimer();
    }

    public partial interface IDispatcherTimer
    {
        TimeSpan Interval { get; set; }
        bool IsRepeating { get; set; }
        event EventHandler Tick;
        void Start();
        void Stop();
    }

    public partial class Dispatcher : IDispatcher
    {
        static readonly Dispatcher Shared = new Dispatcher();

        public static IDispatcher GetForCurrentThread() => Shared;

        public bool Dispatch(Action action)
        {
            ArgumentNullException.ThrowIfNull(action);
            action();
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            ArgumentNullException.ThrowIfNull(action);
            _ = Task.Delay(delay).ContinueWith(_ => action(), TaskScheduler.Default);
            return true;
        }

        public IDispatcherTimer CreateTimer() => new DispatcherTimer();
    }

    /// <summary>Raises Tick every Interval (once when not repeating) on a thread-pool thread.</summary>
    public partial class DispatcherTimer : IDispatcherTimer
    {
        readonly object _lock = new object();
        Timer _timer;
        TimeSpan _interval;

        public TimeSpan Interval
        {
            get => _interval;
            set
            {
                _interval = value;
                lock (_lock)
                    _timer?.Change(Period(), IsRepeating ? Period() : Timeout.InfiniteTimeSpan);
            }
        }

        public bool IsRepeating { get; set; } = true;
        public bool IsRunning { get; private set; }
        public event EventHandler Tick;

        TimeSpan Period() => _interval <= TimeSpan.Zero ? TimeSpan.FromMilliseconds(1) : _interval;

        public void Start()
        {
            lock (_lock)
            {
                if (IsRunning)
                    return;
                IsRunning = true;
                _timer = new Timer(OnTimer, null, Period(), IsRepeating ? Period() : Timeout.InfiniteTimeSpan);
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                IsRunning = false;
                _timer?.Dispose();
                _timer = null;
            }
        }

        int _ticking;

        // Like a UI-thread timer, one Tick runs at a time: a tick that comes while the last one runs is skipped.
        void OnTimer(object state)
        {
            if (!IsRunning || Interlocked.Exchange(ref _ticking, 1) == 1)
                return;
            try
            {
                if (!IsRepeating)
                    Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                Interlocked.Exchange(ref _ticking, 0);
            }
        }
    }
}

// Stand-in for Microsoft.Maui.Controls: Application (Current, resources, theme, windows, OnStart),
// Window (its page is shown: the old page disappears, the new one appears; Created/Activated as the host opens it;
// the WinUI window as its handler's PlatformView) and TitleBar.
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Handlers;

namespace Microsoft.Maui.Controls
{
    public partial class AppThemeChangedEventArgs : EventArgs
    {
        public AppThemeChangedEventArgs(AppTheme appTheme) => RequestedTheme = appTheme;
        public AppTheme RequestedTheme { get; }
    }

    public partial class Application : Element, IApplication
    {
        readonly List<Window> _windows = new();
        ResourceDictionary _resources;
        AppTheme _userAppTheme;
        bool _started;

        public Application() => Current = this;

        public static Application Current { get; set; }

        public event EventHandler<AppThemeChangedEventArgs> RequestedThemeChanged;

        public ResourceDictionary Resources
        {
            get => _resources ??= new ResourceDictionary();
            set => _resources = value;
        }

        /// <summary>The theme of the host system: the stand-in host shows a light desktop.</summary>
        public AppTheme PlatformAppTheme => AppTheme.Light;

        public AppTheme RequestedTheme => _userAppTheme != AppTheme.Unspecified ? _userAppTheme : PlatformAppTheme;

        public AppTheme UserAppTheme
        {
            get => _userAppTheme;
            set
            {
                var before = RequestedTheme;
                _userAppTheme = value;
                OnPropertyChanged();
                if (RequestedTheme != before)
                    RequestedThemeChanged?.Invoke(this, new AppThemeChangedEventArgs(RequestedTheme));
            }
        }

        public IReadOnlyList<Window> Windows
        {
            get { lock (_windows) return _windows.ToList(); }
        }

        protected virtual void OnStart() { }
        protected virtual void OnResume() { }

        protected virtual Window CreateWindow(IActivationState activationState)
            => throw new NotImplementedException("Override CreateWindow to give the application its window.");

        /// <summary>What the host does first: the application makes its window, which joins Windows.</summary>
        IWindow IApplication.CreateWindow(IActivationState activationState)
        {
            var window = CreateWindow(activationState);
            lock (_windows) _windows.Add(window);
            AddLogicalChild(window);
            return window;
        }

        /// <summary>Ends the application as Windows does: each window's page goes, the window is destroyed, the process exits.</summary>
        public void Quit()
        {
            Console.WriteLine("[app] quit");
            foreach (var window in Windows)
            {
                window.Page?.HideFromWindow();
                ((IWindow)window).Destroying();
                lock (_windows) _windows.Remove(window);
                RemoveLogicalChild(window);
            }
            Environment.Exit(0);
        }

        internal void SendStart()
        {
            if (_started)
                return;
            _started = true;
            OnStart();
        }
    }

    public partial class Window : NavigableElement, IWindow
    {
        Page _page;

        public Window() { }

        public event EventHandler Created;
        public event EventHandler Activated;
        public event EventHandler Destroying;
        public event EventHandler SizeChanged;
        public TitleBar TitleBar { get; set; }
        /// <summary>
        /// Fixed at 1280 by 800. Nothing shown here changes the size or raises SizeChanged, unlike
        /// a window that follows the platform window's size.
        /// </summary>
        public double Width { get; private set; } = 1280;
        public double Height { get; private set; } = 800;
        public bool IsCreated { get; private set; }

        public Page Page
        {
            get => _page;
            set
            {
                if (_page == value)
                    return;
                var old = _page;
                _page = value;
                if (old != null)
                {
                    old.HideFromWindow();
                    RemoveLogicalChild(old);
                }
                if (value != null)
                {
                    AddLogicalChild(value);
                    if (IsCreated)
                        Show(value);
                }
                OnPropertyChanged();
            }
        }

        void Show(Page page)
        {
            Console.WriteLine($"[page] {page.GetType().Name}");
            page.ShowIn(this);
        }

        // The host drives the window's life as the platform window would.
        void IWindow.Created()
        {
            Handler ??= new WindowHandler();
            IsCreated = true;
            Created?.Invoke(this, EventArgs.Empty);
            (Parent as Application)?.SendStart();
        }

        void IWindow.Activated()
        {
            if (_page != null && !_page.IsAppearing)
                Show(_page);
            Activated?.Invoke(this, EventArgs.Empty);
        }

        void IWindow.Destroying() => Destroying?.Invoke(this, EventArgs.Empty);
    }

    public partial class TitleBar : ContentView
    {
        public string Title { get; set; }
        public Color ForegroundColor { get; set; }
    }
}

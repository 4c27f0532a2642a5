namespace LannoTro.Helpers;

/// <summary>
/// Keeps a chart in step with the app theme: reports the theme (true when dark) at once and on
/// every theme change, then redraws the chart's GraphicsView. Dispose to stop listening.
/// </summary>
public sealed class ThemeSync : IDisposable
{
    private readonly GraphicsView _view;
    private readonly Action<bool> _onThemeChanged;
    private readonly Application? _application;

    private ThemeSync(GraphicsView view, Action<bool> onThemeChanged)
    {
        _view = view;
        _onThemeChanged = onThemeChanged;
        // Captured once so Dispose unsubscribes from the same Application that Track subscribed
        // to.
        _application = Application.Current;
    }

    public static ThemeSync Track(GraphicsView view, Action<bool> onThemeChanged)
    {
        var sync = new ThemeSync(view, onThemeChanged);

        if (sync._application != null)
        {
            sync._application.RequestedThemeChanged += sync.OnRequestedThemeChanged;
        }

        // Applied at once, after subscribing; with no Application the chart starts in light mode.
        sync.Apply(sync._application?.RequestedTheme == AppTheme.Dark);
        return sync;
    }

    private void OnRequestedThemeChanged(object? sender, AppThemeChangedEventArgs e)
    {
        // Marshalled to the main thread because the callback and Invalidate touch the UI.
        MainThread.BeginInvokeOnMainThread(() => Apply(e.RequestedTheme == AppTheme.Dark));
    }

    private void Apply(bool isDark)
    {
        _onThemeChanged(isDark);
        _view.Invalidate();
    }

    public void Dispose()
    {
        if (_application != null)
        {
            _application.RequestedThemeChanged -= OnRequestedThemeChanged;
        }
    }
}

/*
 * Shows a 32×32 tappable icon that turns into a circular progress ring while the bound
 * SearchResultItem is downloading. Binding Result subscribes to the item's PropertyChanged.
 * Changes to IsDownloading or DownloadProgress are posted to the main thread and go to Refresh,
 * which swaps the label and graphics view and pushes progress and a theme colour into the view's
 * single drawable. Loaded and Unloaded detach and reattach the item and theme subscriptions, so a
 * recycled or re-shown view picks up updates again. A tap passes the item to Command unless it is
 * already downloading.
 */
using ObleVex.Core.Graphics.Extensions;
using ObleVex.Core.Models;
namespace LannoTro.Controls;

public class DownloadIconView : ContentView
{
    /// <summary>
    /// Its propertyChanged callback moves the PropertyChanged subscription from the old item to the
    /// new one.
    /// </summary>
    public static readonly BindableProperty ResultProperty =
        BindableProperty.Create(
            nameof(Result),
            typeof(SearchResultItem),
            typeof(DownloadIconView),
            default(SearchResultItem),
            BindingMode.OneWay,
            propertyChanged: OnResultChanged);

    public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(
            nameof(Command),
            typeof(System.Windows.Input.ICommand),
            typeof(DownloadIconView));

    public SearchResultItem Result
    {
        get => (SearchResultItem)GetValue(ResultProperty);
        set => SetValue(ResultProperty, value);
    }

    public System.Windows.Input.ICommand Command
    {
        get => (System.Windows.Input.ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    private readonly Label _iconLabel;
    private readonly GraphicsView _progressView;
    /// <summary>
    /// The view keeps one instance for its lifetime; Refresh changes its fields and calls
    /// Invalidate to repaint.
    /// </summary>
    private readonly CircularProgressDrawable _drawable = new();
    private readonly Color _accentLight;
    private readonly Color _accentDark;

    public DownloadIconView()
    {
        WidthRequest = 32;
        HeightRequest = 32;

        _accentLight = (Color)Application.Current.Resources["DownloadIconLight"];
        _accentDark = (Color)Application.Current.Resources["DownloadIconDark"];

        _iconLabel = new Label
        {
            Text = "\uf0ed",
            FontFamily = "AwesomeFontSolid",
            FontSize = 18,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            InputTransparent = true
        };
        // The label follows the theme by itself. The ring colour is set by hand in Refresh, so a
        // theme change needs OnRequestedThemeChanged.
        _iconLabel.SetAppThemeColor(Label.TextColorProperty, _accentLight, _accentDark);

        // Both children are InputTransparent, so taps fall through to the recognizer on the grid.
        _progressView = new GraphicsView
        {
            Drawable = _drawable,
            IsVisible = false,
            InputTransparent = true
        };

        var grid = new Grid();
        grid.Children.Add(_iconLabel);
        grid.Children.Add(_progressView);

        var tap = new TapGestureRecognizer();
        tap.Tapped += OnTapped;
        grid.GestureRecognizers.Add(tap);

        Content = grid;

        // The constructor subscribes once. Loaded removes before adding, so a first Loaded right
        // after construction does not attach the handler twice.
        Application.Current.RequestedThemeChanged += OnRequestedThemeChanged;
        Loaded += (s, e) =>
        {
            // Loaded again after an unload (list recycling, back navigation): the subscriptions come back.
            if (Result is not null)
            {
                // Removing first keeps a single subscription even when OnResultChanged has already
                // attached one.
                Result.PropertyChanged -= OnResultPropertyChanged;
                Result.PropertyChanged += OnResultPropertyChanged;
            }
            Application.Current.RequestedThemeChanged -= OnRequestedThemeChanged;
            Application.Current.RequestedThemeChanged += OnRequestedThemeChanged;
            // Catches up on download changes that were missed while the view was unloaded.
            Refresh();
        };
        Unloaded += (s, e) =>
        {
            // Detaching keeps the item and the application from calling into a view that is off
            // screen.
            if (Result is not null)
                Result.PropertyChanged -= OnResultPropertyChanged;
            Application.Current.RequestedThemeChanged -= OnRequestedThemeChanged;
        };
    }

    private void OnTapped(object? sender, TappedEventArgs e)
    {
        // Taps are ignored with no item or during a download, so they never reach the command in
        // that state.
        if (Result is null || Result.IsDownloading)
            return;

        // A null Command makes the comparison false, so nothing runs.
        if (Command?.CanExecute(Result) == true)
            Command.Execute(Result);
    }

    private void OnRequestedThemeChanged(object? sender, AppThemeChangedEventArgs e)
    {
        // Only the ring needs recolouring, and only while it is visible.
        if (_progressView.IsVisible)
            Refresh();
    }

    private static void OnResultChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not DownloadIconView view)
            return;

        // Detaching from the old item first stops a replaced item from driving this view.
        if (oldValue is SearchResultItem oldResult)
            oldResult.PropertyChanged -= view.OnResultPropertyChanged;

        // A null new value only detaches; the visuals keep their last state.
        if (newValue is SearchResultItem newResult)
        {
            newResult.PropertyChanged += view.OnResultPropertyChanged;
            view.Refresh();
        }
    }

    private void OnResultPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Other property names are ignored. The event may be raised off the UI thread, so the
        // update is posted to the main thread.
        if (e.PropertyName is nameof(SearchResultItem.IsDownloading) or nameof(SearchResultItem.DownloadProgress))
            MainThread.BeginInvokeOnMainThread(Refresh);
    }

    private void Refresh()
    {
        if (Result is null)
            return;

        // For example, IsDownloading true hides the label and shows the ring at DownloadProgress.
        // False shows the label again and leaves the hidden drawable untouched.
        var downloading = Result.IsDownloading;
        _iconLabel.IsVisible = !downloading;
        _progressView.IsVisible = downloading;

        if (downloading)
        {
            _drawable.Progress = Result.DownloadProgress;
            // The colour is chosen again on each refresh from the theme current at that moment.
            _drawable.RingColor = Application.Current.RequestedTheme == AppTheme.Dark
                ? _accentDark
                : _accentLight;
            _progressView.Invalidate();
        }
    }
}

/*
 * Abstract base page that wraps each derived page's content in a shared frame: a top bar with a
 * kebab menu in row 0, a content host in row 1, an optional bottom tab bar in row 2, and full-page
 * overlays stacked across every row. Content that a derived page sets through PageContent flows
 * through OnPageContentChanged into the content host, while the page's own Content stays the root
 * grid. Events from injected services drive the frame: chrome changes update the avatar, menu
 * items and bar visibility; alert-count and layout-preference changes rebuild the tab items;
 * connectivity changes show a blocking overlay and start a pulse loop. Display orientation changes
 * feed EvaluateRotationLock, which reruns with the last known orientation when the media preview's
 * landscape allowance changes. Overlays added later to the grid draw above earlier ones, so the
 * rotation lock sits on top.
 */
using System.Linq;
using LannoTro.ViewModels;
using LannoTro.Services;
using Microsoft.Maui.Graphics;
using ObleVex.Core.Platforms;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using ObleVex.Core.Languages;
using LannoTro.Models;
using ObleVex.Core.Services;

namespace LannoTro.Controls;

/// <summary>
/// Makes child content declared in XAML on a derived page set PageContent instead of Content, so
/// the root grid built in the constructor is not replaced.
/// </summary>
[ContentProperty(nameof(PageContent))]
public abstract class AppContentPage : ContentPage
{
    /// <summary>
    /// Bindable so the content can be set from XAML or bound; its change callback moves the view
    /// into the content host row.
    /// </summary>
    public static readonly BindableProperty PageContentProperty =
        BindableProperty.Create(nameof(PageContent), typeof(View), typeof(AppContentPage),
            propertyChanged: OnPageContentChanged);

    public View? PageContent
    {
        get => (View?)GetValue(PageContentProperty);
        set => SetValue(PageContentProperty, value);
    }

    private readonly ContentView _contentHost;
    /// <summary>
    /// Null when the page is built with showBottomBar false; every member that touches it checks
    /// for null first.
    /// </summary>
    private readonly BottomTabBarView? _bottomBar;
    private readonly INavigationChromeService _navigationChrome;
    private readonly Border _kebabDropdownBorder;
	private readonly VerticalStackLayout _kebabMenuList;
	private readonly IConnectivityProvider _connectivityProvider;
	private readonly Grid _connectivityOverlay;
	private readonly Image _connectivityIcon;
	/// <summary>
	/// Guard flag that stops a second pulse loop from starting while one is already awaiting its
	/// scale animations.
	/// </summary>
	private bool _isAnimatingConnectivityIcon;
	private readonly Border _rotationLockOverlay;
	private Image? _rotationLockIcon;
	private bool _isAnimatingRotationIcon;
	private readonly MediaPreviewOverlay _mediaPreviewOverlay;
	/// <summary>
	/// Result of the last EvaluateRotationLock call; it decides whether the overlay needs to change
	/// and is also the condition that ends the rotation loop.
	/// </summary>
	private bool _isRotationLockVisible;
	/// <summary>
	/// Kept so that a change in the media preview's landscape allowance can be re-evaluated without
	/// waiting for a new display event.
	/// </summary>
	private DisplayOrientation _lastOrientation;
	private readonly Grid _rootGrid;
	private readonly TagsOverlay _tagsOverlay;
	private readonly AboutOverlay _aboutOverlay;
	private readonly IAlertsCountService _alertsCountService;
	private readonly ISessionWatcher _sessionWatcher;
	/// <summary>
	/// Route key of this page, matched against the tab RouteKey values to mark the current tab as
	/// selected.
	/// </summary>
	private readonly string? _selfRouteKey;



    /// <summary>
    /// Builds the whole visual tree. It needs IPlatformApplication.Current to be set, and
    /// GetRequiredService throws if any of the four services is not registered.
    /// </summary>
    protected AppContentPage(bool showBottomBar = true, string? selfRouteKey = null)
    {
        _selfRouteKey = selfRouteKey;

        // The Shell navigation bar and back button are hidden; the page draws its own TopBarView
        // in row 0.
        Shell.SetNavBarIsVisible(this, false);
        Shell.SetBackButtonBehavior(this, new BackButtonBehavior { IsVisible = false });
        _navigationChrome = IPlatformApplication.Current!.Services
            .GetRequiredService<INavigationChromeService>();
        _connectivityProvider = IPlatformApplication.Current!.Services
            .GetRequiredService<IConnectivityProvider>();
        _alertsCountService = IPlatformApplication.Current!.Services
            .GetRequiredService<IAlertsCountService>();
        _sessionWatcher = IPlatformApplication.Current!.Services
            .GetRequiredService<ISessionWatcher>();

        // The Changed event may be raised off the UI thread, so the tab rebuild is queued on the
        // main thread.
        _alertsCountService.Changed += () =>
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(RefreshBottomBarItems);

        var topBar = new TopBarView();
        // On desktop the top bar title is cleared.
        if (DeviceInfo.Idiom == DeviceIdiom.Desktop)
        {
            topBar.Title = string.Empty;
        }
        topBar.AvatarInitials = "\uF007";
        // The avatar tap goes to the absolute route //Profile and does nothing when no Shell is
        // current.
        topBar.AvatarTappedCommand = new Command(async () =>
        {
            if (Shell.Current != null)
                await Shell.Current.GoToAsync("//Profile");
        });
        UpdateTopBarAvatarVisibility(topBar);

        // Initialize kebab menu container (populated by UpdateTopBarMenuItems)
        _kebabMenuList = new VerticalStackLayout
        {
            Padding = 4,
            Spacing = 0
        };

        // Starts hidden and is anchored top-right, 46 units down, so it opens just under the top
        // bar; it later spans every row so it can float over the content.
        _kebabDropdownBorder = new Border
        {
            IsVisible = false,
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.Start,
            Margin = new Thickness(0, 46, 16, 0),
            WidthRequest = 180,
            Padding = 0,
            StrokeThickness = 1,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 6 },
            Content = _kebabMenuList
        };
        // Theme-dependent colors are read from app resources; the cast throws if a key is missing
        // or does not hold a Color.
        _kebabDropdownBorder.SetAppThemeColor(Border.StrokeProperty,
            (Color)Application.Current!.Resources["BorderStrongLight"],
            (Color)Application.Current!.Resources["BorderStrongDark"]);
        _kebabDropdownBorder.SetAppThemeColor(Border.BackgroundColorProperty,
            (Color)Application.Current!.Resources["Surface1Light"],
            (Color)Application.Current!.Resources["Surface1Dark"]);

        // Fills the menu once at construction; after that, only ChromeChanged refreshes it.
        UpdateTopBarMenuItems();

        // Each tap flips visibility; the menu item commands hide the dropdown again before acting.
        topBar.KebabTapped += (s, e) =>
        {
            _kebabDropdownBorder.IsVisible = !_kebabDropdownBorder.IsVisible;
        };

        // Both the avatar and the menu depend on IsPostLoginPhase, so both are recomputed on every
        // chrome change, on the main thread.
        _navigationChrome.ChromeChanged += () => MainThread.BeginInvokeOnMainThread(() =>
        {
            UpdateTopBarAvatarVisibility(topBar);
            UpdateTopBarMenuItems();
        });

        _connectivityIcon = new Image
        {
            HeightRequest = 80,
            WidthRequest = 80,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Aspect = Aspect.AspectFit,
            Source = new FontImageSource
            {
                Glyph = "\uF071",
                FontFamily = "AwesomeFontSolid",
                Color = Colors.Yellow,
                Size = 50
            }
        };

        var connectivityTitle = new Label
        {
            Text = Language.UI_ConnectionValidationErrorText,
            TextColor = Colors.Yellow,
            FontAttributes = FontAttributes.Bold,
            FontSize = 20,
            HorizontalTextAlignment = TextAlignment.Center
        };

        var connectivityCard = new Border
        {
            BackgroundColor = Color.FromArgb("#222222"),
            Stroke = Colors.Yellow,
            StrokeThickness = 2,
            Padding = 30,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            MaximumWidthRequest = 500,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 10 },
            Content = new VerticalStackLayout
            {
                Spacing = 20,
                Children =
                {
                    _connectivityIcon,
                    connectivityTitle
                }
            }
        };

        // Starts visible if the device is already offline when the page is built.
        _connectivityOverlay = new Grid
        {
            BackgroundColor = Color.FromArgb("#CC000000"),
            InputTransparent = false,
            IsVisible = !_connectivityProvider.IsConnected,
            Children =
            {
                connectivityCard
            }
        };
        // An empty tap recognizer gives the overlay backdrop a hit target, so taps stop at the
        // overlay instead of reaching the controls beneath it.
        _connectivityOverlay.GestureRecognizers.Add(new TapGestureRecognizer());

        // Shows or hides the overlay on the main thread. Starting the animation while it already
        // runs is a no-op because of the guard flag.
        _connectivityProvider.ConnectivityChanged += (s, isConnected) =>
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                _connectivityOverlay.IsVisible = !isConnected;
                if (!isConnected)
                {
                    StartConnectivityIconAnimation();
                }
            });
        };

        // The event fires only on a change, so an offline state at construction needs its own
        // start.
        if (!_connectivityProvider.IsConnected)
        {
            StartConnectivityIconAnimation();
        }

        _rotationLockOverlay = BuildRotationLockOverlay();
        _mediaPreviewOverlay = new MediaPreviewOverlay();
        // Re-checks the rotation lock with the stored orientation when the preview starts or stops
        // allowing landscape.
        _mediaPreviewOverlay.AllowsLandscapeChanged += (s, e) => EvaluateRotationLock(_lastOrientation);

        _tagsOverlay = new TagsOverlay();
        _aboutOverlay = new AboutOverlay();

        // Subscribes to the device-wide display event so rotations reach EvaluateRotationLock.
        DeviceDisplay.Current.MainDisplayInfoChanged += OnMainDisplayInfoChanged;

        _contentHost = new ContentView();

        // Row 0 is sized to the top bar and row 1 takes the remaining space; a third auto-sized
        // row is added only when a bottom bar is shown.
        _rootGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)
            }
        };

        _rootGrid.Add(topBar, row: 0);

        _rootGrid.Add(_contentHost, row: 1);

        // Used as the row span of every overlay, so the overlays cover all rows: 2 rows without a
        // bottom bar, 3 with one.
        int rowCount = 2;
        if (showBottomBar)
        {
            _rootGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            // Initial visibility comes from the chrome service, and the items are built with the
            // current badge and route selection.
            _bottomBar = new BottomTabBarView
            {
                IsVisible = _navigationChrome.ShowBottomBar,
                Items = BuildBottomBarItems()
            };
            _rootGrid.Add(_bottomBar, row: 2);
            _navigationChrome.ChromeChanged += OnChromeChanged;
            _navigationChrome.LayoutPreferencesChanged += RefreshBottomBarItems;
            rowCount = 3;
        }

        // Every overlay starts at row 0 and spans rowCount rows. Add order sets stacking: the
        // kebab dropdown is lowest and the rotation lock overlay is topmost.
        _rootGrid.Add(_kebabDropdownBorder, row: 0);
        Grid.SetRowSpan(_kebabDropdownBorder, rowCount);
        _rootGrid.Add(_connectivityOverlay, row: 0);
        Grid.SetRowSpan(_connectivityOverlay, rowCount);
        _rootGrid.Add(_mediaPreviewOverlay, row: 0);
        Grid.SetRowSpan(_mediaPreviewOverlay, rowCount);
        _rootGrid.Add(_tagsOverlay, row: 0);
        Grid.SetRowSpan(_tagsOverlay, rowCount);
        _rootGrid.Add(_aboutOverlay, row: 0);
        Grid.SetRowSpan(_aboutOverlay, rowCount);
        _rootGrid.Add(_rotationLockOverlay, row: 0);
        Grid.SetRowSpan(_rotationLockOverlay, rowCount);

        _rootGrid.SetAppThemeColor(Grid.BackgroundColorProperty,
            (Color)Application.Current!.Resources["Surface0Light"],
            (Color)Application.Current!.Resources["Surface0Dark"]);

        // Replaces the page content with the root grid; the derived page's view lives inside
        // _contentHost.
        Content = _rootGrid;

        // Orientation events only report changes, so the current orientation is checked once at
        // construction.
        EvaluateRotationLock(DeviceDisplay.Current.MainDisplayInfo.Orientation);
    }

    private void OnChromeChanged() => MainThread.BeginInvokeOnMainThread(() =>
    {
        if (_bottomBar != null)
            _bottomBar.IsVisible = _navigationChrome.ShowBottomBar;
    });

    /// <summary>
    /// Builds a new list on each call, so badge state and localized labels reflect the moment of
    /// the call. Each command shares the same list so a tap can disable the other tabs.
    /// </summary>
    private List<BottomTabItem> BuildBottomBarItems()
    {
        var items = new List<BottomTabItem>
        {
            new() { Icon = "\uF080", Label = Language.UI_StatisticsText,  ColorKey = "StatisticsIcon", RouteKey = "Statistics" },
            new() { Icon = "\uF0A0", Label = Language.UI_ConsumptionText, ColorKey = "ConsumptionIcon", RouteKey = "Consumption" },
            new() { Icon = "\uF0F3", Label = Language.UI_AlertsText,      ColorKey = "AlertsIcon",      RouteKey = "Alerts", HasBadge = _alertsCountService.HasAlerts },
            new() { Icon = "\uF093", Label = Language.UI_ArchiveText,     ColorKey = "DownloadIcon",    RouteKey = "Upload" },
            new() { Icon = "\uF002", Label = Language.UI_SearchText,      ColorKey = "Accent",          RouteKey = "Search" },
        };

        foreach (var item in items)
        {
            // Each command captures its own item and the shared list.
            var self = item;
            item.Command = new Command(async () => await NavigateFromBottomBarAsync(items, self));
        }

        // Highlight the item for the currently active route.
        if (_selfRouteKey != null)
        {
            // Only the first item whose RouteKey equals the page key is marked; if none match, no
            // tab is selected.
            var active = items.FirstOrDefault(i => i.RouteKey == _selfRouteKey);
            if (active != null) active.IsSelected = true;
        }

        return items;
    }

    /// <summary>
    /// Static and works only on the list it is given, so a rebuilt list has its own independent
    /// loading and enabled state.
    /// </summary>
    private static async Task NavigateFromBottomBarAsync(List<BottomTabItem> items, BottomTabItem tappedItem)
    {
        // Avoid re-entrancy while an icon animation is still playing.
        if (items.Any(i => i.IsLoading)) return;

        // Only the tapped icon animates; all others are disabled for the duration of the animation.
        tappedItem.IsLoading = true;
        foreach (var other in items.Where(i => i != tappedItem))
            other.IsTapEnabled = false;

        // Let the first animation cycle complete before navigating.
        await Task.Delay(50);

        // The tab key becomes an absolute route, e.g. Alerts becomes //Alerts. With no current
        // Shell nothing navigates, but the finally block still restores the tabs.
        try
        {
            if (Shell.Current != null)
                await Shell.Current.GoToAsync($"//{tappedItem.RouteKey}");
        }
        finally
        {
            // Guaranteed restore even if navigation fails for any reason.
            tappedItem.IsLoading = false;
            foreach (var item in items)
                item.IsTapEnabled = true;
        }
    }

    /// <summary>
    /// Does nothing when the page has no bottom bar; otherwise it swaps in a freshly built item
    /// list on the main thread.
    /// </summary>
    private void RefreshBottomBarItems()
    {
        if (_bottomBar == null) return;
        MainThread.BeginInvokeOnMainThread(() => _bottomBar.Items = BuildBottomBarItems());
    }

    /// <summary>Indicates whether the bottom tab bar is currently collapsed.</summary>
    protected bool IsBottomBarCollapsed => _bottomBar?.IsBarCollapsed ?? false;

    /// <summary>Collapses the bottom tab bar.</summary>
    protected void CollapseBottomBar(bool animate = true) => _bottomBar?.Collapse(animate);

    /// <summary>Restores the bottom tab bar to view.</summary>
    protected void ExpandBottomBar(bool animate = true) => _bottomBar?.Expand(animate);

    /// <summary>Shows the media preview overlay in a loading state.</summary>
    protected void ShowMediaPreviewLoading() => _mediaPreviewOverlay.ShowLoading();

    /// <summary>Shows the media preview overlay with the supplied content.</summary>
    protected void ShowMediaPreview(MediaPreviewContent content) => _mediaPreviewOverlay.ShowContent(content);

    /// <summary>Hides the media preview overlay.</summary>
    protected void HideMediaPreview() => _mediaPreviewOverlay.Hide();

    /// <summary>Shows the tags editor overlay in a loading state.</summary>
    protected void ShowTagsOverlayLoading() => _tagsOverlay.ShowLoading();

    /// <summary>Shows the tags editor overlay with the supplied content.</summary>
    protected void ShowTagsOverlay(TagsEditorContent content) => _tagsOverlay.ShowContent(content);

    /// <summary>Closes the tags editor overlay.</summary>
    protected void HideTagsOverlay() => _tagsOverlay.Hide();

    /// <summary>
    /// Static property callback that routes the new value to the page's content host; a value that
    /// is not a View clears the host.
    /// </summary>
    private static void OnPageContentChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        if (bindable is AppContentPage page)
            page._contentHost.Content = newValue as View;
    }

    /// <summary>
    /// The avatar shows only when the user is past login and the bottom bar is shown; if either is
    /// false, it is hidden.
    /// </summary>
    private void UpdateTopBarAvatarVisibility(TopBarView topBar)
    {
        topBar.ShowAvatar = _navigationChrome.IsPostLoginPhase && _navigationChrome.ShowBottomBar;
    }

    /// <summary>
    /// Fire-and-forget loop. IsConnected is checked after each 1.6 s cycle (800 ms up to 1.10
    /// scale, 800 ms down to 0.85), so the loop ends at most one cycle after reconnection and then
    /// clears the guard.
    /// </summary>
    private async void StartConnectivityIconAnimation()
    {
        if (_isAnimatingConnectivityIcon) return;

        _isAnimatingConnectivityIcon = true;

        while (!_connectivityProvider.IsConnected)
        {
            await _connectivityIcon.ScaleToAsync(1.10, 800, Easing.CubicInOut);
            await _connectivityIcon.ScaleToAsync(0.85, 800, Easing.CubicInOut);
        }

        _isAnimatingConnectivityIcon = false;
    }

    /// <summary>
    /// Rebuilds the menu from the chrome state: Settings is added only after login, and About is
    /// always added. Both commands close the dropdown first.
    /// </summary>
    private void UpdateTopBarMenuItems()
    {
        var items = new List<TopBarMenuItem>();
        if (_navigationChrome.IsPostLoginPhase)
        {
            items.Add(new TopBarMenuItem
            {
                Text = Language.UI_SettingsText,
                Icon = "\uF013",
                Command = new Command(async () =>
                {
                    _kebabDropdownBorder.IsVisible = false;
                    if (Shell.Current != null) await Shell.Current.GoToAsync("//Settings");
                })
            });
        }
        // About is always accessible
        items.Add(new TopBarMenuItem
        {
            Text = LocalizationResourceManager.Instance["UI_AboutText"],
            Icon = "\uF05A",
            Command = new Command(() =>
            {
                _kebabDropdownBorder.IsVisible = false;
                // Resolves every registered IAboutInfoProvider at tap time and joins their items,
                // in provider order, into one list for the overlay.
                var providers = IPlatformApplication.Current!.Services
                    .GetServices<IAboutInfoProvider>();
                var allItems = providers.SelectMany(p => p.GetItems()).ToList();
                _aboutOverlay.Show(allItems);
            })
        });

        // The items source is cleared first and set again last, so the children are recreated with
        // the template below in place.
        BindableLayout.SetItemsSource(_kebabMenuList, null);
        // The template binds by name to the Icon, Text and Command properties of each
        // TopBarMenuItem; the whole row is the tap target.
        BindableLayout.SetItemTemplate(_kebabMenuList, new DataTemplate(() =>
        {
            var grid = new Grid
            {
                Padding = new Thickness(12, 10),
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star)
                },
                ColumnSpacing = 10
            };

            var icon = new Label
            {
                FontFamily = "AwesomeFontSolid",
                FontSize = 15,
                VerticalOptions = LayoutOptions.Center
            };
            icon.SetBinding(Label.TextProperty, "Icon");
            Grid.SetColumn(icon, 0);

            var text = new Label
            {
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            text.SetBinding(Label.TextProperty, "Text");
            Grid.SetColumn(text, 1);

            grid.Add(icon);
            grid.Add(text);

            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "Command");
            grid.GestureRecognizers.Add(tap);

            return grid;
        }));
        BindableLayout.SetItemsSource(_kebabMenuList, items);
    }

    /// <summary>
    /// Builds a three-column panel: icon and title, a 2-unit divider, and a message. It stores the
    /// icon for the rotation loop and returns the overlay hidden at opacity 0, so the first fade-in
    /// starts from transparent.
    /// </summary>
    private Border BuildRotationLockOverlay()
    {
        var phoneIcon = new Image
        {
            WidthRequest = 80,
            HeightRequest = 80,
            Source = new FontImageSource
            {
                FontFamily = "AwesomeFontSolid",
                Glyph = "\uF021",
                Color = Colors.DarkGreen,
            },
        };
        _rotationLockIcon = phoneIcon;

        var phoneLabel = new Label
        {
            Text = Language.UI_RotateDeviceTitleText,
            HorizontalTextAlignment = TextAlignment.Center,
        };

        var phoneBlock = new VerticalStackLayout
        {
            Spacing = 15,
            VerticalOptions = LayoutOptions.Center,
            Children = { phoneIcon, phoneLabel }
        };
        Grid.SetColumn(phoneBlock, 0);

        var divider = new BoxView
        {
            WidthRequest = 2,
            HeightRequest = 180,
            VerticalOptions = LayoutOptions.Center,
        };
        divider.SetAppThemeColor(BoxView.ColorProperty,
            (Color)Application.Current!.Resources["BorderStrongLight"],
            (Color)Application.Current!.Resources["BorderStrongDark"]);
        Grid.SetColumn(divider, 1);

        var messageLabel = new Label
        {
            Text = Language.UI_RotateDeviceMessageText,
            FontSize = 17,
            TextColor = Color.FromArgb("#555555"),
            HorizontalTextAlignment = TextAlignment.Center,
            LineBreakMode = LineBreakMode.WordWrap,
        };

        var messageBlock = new VerticalStackLayout
        {
            VerticalOptions = LayoutOptions.Center,
            Children = { messageLabel }
        };
        Grid.SetColumn(messageBlock, 2);

        var panelGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(2)),
                new ColumnDefinition(GridLength.Star),
            },
            ColumnSpacing = 30,
            Padding = 40,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Fill,
            Children = { phoneBlock, divider, messageBlock }
        };

        var overlay = new Border
        {
            IsVisible = false,
            Opacity = 0,
            VerticalOptions = LayoutOptions.Fill,
            HorizontalOptions = LayoutOptions.Fill,
            StrokeThickness = 0,
            InputTransparent = false,
            Content = panelGrid,
        };
        overlay.SetAppThemeColor(Border.BackgroundColorProperty,
            (Color)Application.Current!.Resources["Surface1Light"],
            (Color)Application.Current!.Resources["Surface1Dark"]);

        return overlay;
    }

    private void OnMainDisplayInfoChanged(object? sender, DisplayInfoChangedEventArgs e)
    {
        EvaluateRotationLock(e.DisplayInfo.Orientation);
    }

    /// <summary>
    /// The lock is shown only on phones in Landscape while the media preview does not allow
    /// landscape. For example, a phone in landscape with AllowsLandscape false shows it; when the
    /// preview then allows landscape, the re-check hides it.
    /// </summary>
    private void EvaluateRotationLock(DisplayOrientation orientation)
    {
        _lastOrientation = orientation;
        bool shouldBeVisible =
            DeviceInfo.Idiom == DeviceIdiom.Phone &&
            orientation == DisplayOrientation.Landscape &&
            !_mediaPreviewOverlay.AllowsLandscape;

        // Returns early when the state is unchanged, so repeated display events do not vibrate
        // again or restart the fade.
        if (shouldBeVisible == _isRotationLockVisible) return;
        _isRotationLockVisible = shouldBeVisible;

        if (shouldBeVisible)
        {
            // Any vibration failure is ignored so the overlay still appears.
            try
            {
                Vibration.Default.Vibrate(TimeSpan.FromMilliseconds(1000));
            }
            catch { }
            _rotationLockOverlay.IsVisible = true;
            // The fade is not awaited; the rotation loop starts at once because the flag is
            // already true.
            _rotationLockOverlay.FadeToAsync(1, 200);
            StartRotationIconAnimation();
        }
        else
        {
            // After the fade-out, IsVisible takes the current flag rather than false, so a lock
            // that became visible again during the 150 ms fade stays visible. The continuation can
            // run off the UI thread, hence the marshal.
            _rotationLockOverlay.FadeToAsync(0, 150).ContinueWith(_ =>
                MainThread.BeginInvokeOnMainThread(() => _rotationLockOverlay.IsVisible = _isRotationLockVisible));
        }
    }

    /// <summary>
    /// Spins the icon 360 degrees over 1500 ms, pauses 400 ms, and repeats while the lock is
    /// visible. The guard prevents a second loop, and finally resets the flag and the rotation.
    /// </summary>
    private async void StartRotationIconAnimation()
    {
        if (_isAnimatingRotationIcon || _rotationLockIcon == null) return;

        _isAnimatingRotationIcon = true;

        try
        {
            while (_isRotationLockVisible)
            {
                // Resets the rotation to 0 so each RotateToAsync covers a full turn instead of
                // finding the icon already at 360.
                _rotationLockIcon.Rotation = 0;
                await _rotationLockIcon.RotateToAsync(360, 1500, Easing.CubicInOut);
                await Task.Delay(400);
            }
        }
        finally
        {
            _isAnimatingRotationIcon = false;
            _rotationLockIcon.Rotation = 0;
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Starts a session check on every appearance without awaiting it, so the page appears
        // without waiting for the result.
        _ = _sessionWatcher.CheckAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        // Cleanup if ViewModel supports it
        if (BindingContext is IResettableViewModel resettableViewModel)
        {
            // Cleanup runs on every disappearance, including when the page is only covered by
            // navigation, if the binding context supports it.
            resettableViewModel.Cleanup();
        }
    }

    /// <summary>
    /// Returning true consumes the hardware back press, so it never navigates back from these
    /// pages.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        return true;
    }
}

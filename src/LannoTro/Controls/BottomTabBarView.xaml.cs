/*
 * A bottom tab bar control fills its item row from the bound Items list, reversing the order when
 * the stored "MirrorForLeftHand" setting is on, and rebuilds that row whenever the app theme
 * changes. Its icon row collapses to zero height or expands to 56 through a tap or a vertical drag
 * on a handle. Each of these actions first aborts both named animations, so only one height
 * animation runs at a time. _isCollapsed records the target state, and the items host ignores
 * input while the bar is collapsed.
 */
using ObleVex.Core.Services;
using Microsoft.Extensions.DependencyInjection;

namespace LannoTro.Controls;

public partial class BottomTabBarView : ContentView
{
    public static readonly BindableProperty ItemsProperty =
        BindableProperty.Create(nameof(Items), typeof(IEnumerable<BottomTabItem>), typeof(BottomTabBarView),
            propertyChanged: OnItemsChanged);

    public IEnumerable<BottomTabItem>? Items
    {
        get => (IEnumerable<BottomTabItem>?)GetValue(ItemsProperty);
        set => SetValue(ItemsProperty, value);
    }

    /// <summary>
    /// Reports the target state set at the start of Collapse or Expand, not the current animated
    /// height.
    /// </summary>
    public bool IsBarCollapsed => _isCollapsed;

    // The icon row's height when fully expanded. Drag tracking starts from the height at the
    // moment the finger goes down, so the bar doesn't jump.
    private const double ExpandedIconRowHeight = 56d;
    private const uint AnimationDurationMs = 220;

    private bool _isCollapsed;
    private double _dragStartHeight;
    private readonly ILocalSettingsStore _settingsStore;

    public BottomTabBarView()
    {
        InitializeComponent();
        // Resolved here so OnItemsChanged can read the mirror setting; the platform services must
        // already exist when the control is built.
        _settingsStore = IPlatformApplication.Current!.Services.GetRequiredService<ILocalSettingsStore>();
        if (Microsoft.Maui.Controls.Application.Current is not null)
        {
            Microsoft.Maui.Controls.Application.Current.RequestedThemeChanged += OnRequestedThemeChanged;
        }
        // Off the page the bar stops following the theme, and follows it again when it comes back.
        Loaded += (_, _) =>
        {
            if (Microsoft.Maui.Controls.Application.Current is null)
                return;
            // Removing before adding keeps exactly one subscription even though the constructor
            // already subscribed; the items are then reapplied so the mirror setting is read
            // again.
            Microsoft.Maui.Controls.Application.Current.RequestedThemeChanged -= OnRequestedThemeChanged;
            Microsoft.Maui.Controls.Application.Current.RequestedThemeChanged += OnRequestedThemeChanged;
            OnItemsChanged(this, null, Items);
        };
        Unloaded += (_, _) =>
        {
            if (Microsoft.Maui.Controls.Application.Current is not null)
                Microsoft.Maui.Controls.Application.Current.RequestedThemeChanged -= OnRequestedThemeChanged;
        };
    }

    private static void OnItemsChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        // Null or non-matching values return early, so clearing Items leaves the last rendered
        // list on screen.
        if (bindable is not BottomTabBarView view || newValue is not IEnumerable<BottomTabItem> items)
        {
            return;
        }

        // With the setting on, items A, B, C are shown as C, B, A.
        var source = view._settingsStore.Get("MirrorForLeftHand", false) ? items.Reverse() : items;
        BindableLayout.SetItemsSource(view.ItemsHost, source.ToList());
    }

    private void OnRequestedThemeChanged(object? sender, AppThemeChangedEventArgs e)
    {
        var currentItems = Items;
        // Clearing the source first makes the layout drop and recreate every item view rather than
        // keeping the existing ones for the same items.
        BindableLayout.SetItemsSource(ItemsHost, null);
        OnItemsChanged(this, null, currentItems);
    }

    // Collapses the icon row down to zero height, leaving just the small drag handle.
    // animate=false snaps without the CubicOut ease.
    public void Collapse(bool animate = true)
    {
        this.AbortAnimation("BottomBarExpand");
        this.AbortAnimation("BottomBarCollapse");

        _isCollapsed = true;
        ItemsHost.InputTransparent = true;
        // A negative HeightRequest means no height was ever requested (MAUI's default is -1), so
        // the row is taken to be fully expanded.
        var from = IconRowWrapper.HeightRequest >= 0 ? IconRowWrapper.HeightRequest : ExpandedIconRowHeight;

        if (!animate)
        {
            // _isCollapsed and input transparency are already updated, so snapping only needs the
            // height.
            IconRowWrapper.HeightRequest = 0;
            return;
        }

        this.Animate(
            "BottomBarCollapse",
            v => IconRowWrapper.HeightRequest = v,
            from,
            0,
            length: AnimationDurationMs,
            easing: Easing.CubicOut);
    }

    public void Expand(bool animate = true)
    {
        this.AbortAnimation("BottomBarExpand");
        this.AbortAnimation("BottomBarCollapse");

        _isCollapsed = false;
        ItemsHost.InputTransparent = false;
        // Unlike Collapse, an unset height is treated as zero here, so the animation grows from
        // nothing.
        var from = IconRowWrapper.HeightRequest >= 0 ? IconRowWrapper.HeightRequest : 0;

        if (!animate)
        {
            IconRowWrapper.HeightRequest = ExpandedIconRowHeight;
            return;
        }

        this.Animate(
            "BottomBarExpand",
            v => IconRowWrapper.HeightRequest = v,
            from,
            ExpandedIconRowHeight,
            length: AnimationDurationMs,
            easing: Easing.CubicOut);
    }

    private void OnHandleTapped(object? sender, TappedEventArgs e)
    {
        if (_isCollapsed)
        {
            Expand();
        }
        else
        {
            Collapse();
        }
    }

    private void OnHandlePanUpdated(object? sender, PanUpdatedEventArgs e)
    {
        switch (e.StatusType)
        {
            case GestureStatus.Started:
                this.AbortAnimation("BottomBarExpand");
                this.AbortAnimation("BottomBarCollapse");
                // The captured height anchors the drag; aborting first stops an animation from
                // overwriting the height mid-gesture.
                _dragStartHeight = IconRowWrapper.HeightRequest >= 0
                    ? IconRowWrapper.HeightRequest
                    : ExpandedIconRowHeight;
                // Input is re-enabled for the drag; the Completed branch then sets it again
                // through Expand or Collapse.
                ItemsHost.InputTransparent = false;
                break;

            case GestureStatus.Running:
                // TotalY = 0 at gesture start. Dragging up (negative TotalY)
                // should grow the height from the value captured at Started.
                var dragged = _dragStartHeight - e.TotalY;
                IconRowWrapper.HeightRequest = Math.Clamp(dragged, 0, ExpandedIconRowHeight);
                break;

            case GestureStatus.Completed:
            case GestureStatus.Canceled:
                // The threshold is half the expanded height: a release at 16 collapses, while a
                // release at 30 expands.
                if (IconRowWrapper.HeightRequest >= 28)
                {
                    Expand();
                }
                else
                {
                    Collapse();
                }

                break;
        }
    }
}

/*
 * Builds the trailing strip of an upload row in code: a status icon, a progress ring with a
 * percentage label, and an action button, stacked horizontally and right-aligned. The bound Item
 * drives everything. The view listens to the item's PropertyChanged and posts RefreshVisualState
 * to the main thread, which recomputes icons, colors, visibility and progress from HasError,
 * IsUploading, Progress and the file extension. Compact changes only sizes, through ApplySizing.
 * Taps become RemoveTapped, CancelTapped or ErrorDetailTapped events carrying the item, and the
 * owner does the actual work.
 */
using Microsoft.Maui.Controls;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Classification;
using ObleVex.Core.Models;

namespace LannoTro.Controls;

/// <summary>
/// Inline trailing action area for an upload file row:
/// <list type="bullet">
///   <item>a status icon showing the file type, or a warning icon when the item has an error (tap opens the error detail)</item>
///   <item>a circular progress ring with the percentage in the center while uploading</item>
///   <item>an action button: cancel while uploading, otherwise remove</item>
/// </list>
/// </summary>
public class UploadFileActionsView : ContentView
{
    public static readonly BindableProperty ItemProperty =
        BindableProperty.Create(nameof(Item), typeof(UploadFileItem), typeof(UploadFileActionsView),
            propertyChanged: OnItemChanged);

    public static readonly BindableProperty CompactProperty =
        BindableProperty.Create(nameof(Compact), typeof(bool), typeof(UploadFileActionsView), false,
            propertyChanged: OnCompactChanged);

    /// <summary>
    /// Sizes come in pairs, and ApplySizing picks the normal or compact value of each from Compact.
    /// Button and ring sizes are equal within each set (32 or 28), so the three slots line up.
    /// </summary>
    private const double NormalButtonSize = 32;
    private const double NormalIconFontSize = 18;
    private const double NormalRingSize = 32;
    private const double NormalSpacing = 4;

    private const double CompactButtonSize = 28;
    private const double CompactIconFontSize = 15;
    private const double CompactRingSize = 28;
    private const double CompactSpacing = 2;

    /// <summary>
    /// Glyphs in the AwesomeFontSolid family. The action icon switches between the first two, and
    /// the status icon uses the third on error.
    /// </summary>
    private const string ActionRemoveGlyph = "\uF82A";
    private const string ActionCancelGlyph = "\uF829";
    private const string WarningGlyph = "\uF071";

    private readonly Grid _statusIconHost;
    private readonly Label _statusIcon;
    private readonly Grid _progressHost;
    private readonly CircularProgressView _progressRing;
    private readonly Label _progressLabel;
    private readonly Grid _actionButton;
    private readonly Label _actionIcon;
    private readonly HorizontalStackLayout _root;

    /// <summary>
    /// The item this view's handler is attached to, kept separately from Item so the handler can be
    /// detached from the old item when Item changes or the view unloads.
    /// </summary>
    private UploadFileItem? _subscribedItem;

    public UploadFileItem? Item
    {
        get => (UploadFileItem?)GetValue(ItemProperty);
        set => SetValue(ItemProperty, value);
    }

    public bool Compact
    {
        get => (bool)GetValue(CompactProperty);
        set => SetValue(CompactProperty, value);
    }

    /// <summary>Fires when the user taps the action button while the file is not uploading — i.e. a remove request.</summary>
    public event EventHandler<UploadFileItem>? RemoveTapped;

    /// <summary>Fires when the user taps the action button while a file is still uploading — i.e. a cancel request.</summary>
    public event EventHandler<UploadFileItem>? CancelTapped;

    /// <summary>Fires when the user taps the error icon on a failed file.</summary>
    public event EventHandler<UploadFileItem>? ErrorDetailTapped;

    public UploadFileActionsView()
    {
        // The indexer and casts require these keys to exist in the application resources as Color
        // values; otherwise construction throws.
        Color normalColor = (Color)Application.Current!.Resources["TextMutedLight"];
        Color normalColorDark = (Color)Application.Current.Resources["TextMutedDark"];
        Color dangerColor = (Color)Application.Current.Resources["DangerLight"];
        Color dangerColorDark = (Color)Application.Current.Resources["DangerDark"];

        // Input-transparent so taps fall through to the host grid, which carries the gesture
        // recognizer.
        _statusIcon = new Label
        {
            FontFamily = "AwesomeFontSolid",
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            InputTransparent = true,
        };
        _statusIcon.SetAppThemeColor(Label.TextColorProperty, normalColor, normalColorDark);

        _statusIconHost = new Grid { _statusIcon };
        var statusTap = new TapGestureRecognizer();
        // The tap raises an event only when the item currently has an error; otherwise it does
        // nothing.
        statusTap.Tapped += (_, _) =>
        {
            if (Item is UploadFileItem item && item.HasError)
                ErrorDetailTapped?.Invoke(this, item);
        };
        _statusIconHost.GestureRecognizers.Add(statusTap);

        _progressRing = new CircularProgressView
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
        };
        _progressLabel = new Label
        {
            FontSize = 9,
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            InputTransparent = true,
        };
        _progressLabel.SetAppThemeColor(Label.TextColorProperty, normalColor, normalColorDark);

        _progressHost = new Grid
        {
            _progressRing,
            _progressLabel,
        };
        // Stays hidden until RefreshVisualState sees an uploading item.
        _progressHost.IsVisible = false;

        _actionIcon = new Label
        {
            FontFamily = "AwesomeFontSolid",
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            InputTransparent = true,
        };
        _actionIcon.SetAppThemeColor(Label.TextColorProperty, dangerColor, dangerColorDark);

        _actionButton = new Grid { _actionIcon };
        var actionTap = new TapGestureRecognizer();
        actionTap.Tapped += (_, _) =>
        {
            if (Item is not UploadFileItem item)
                return;

            // Cancel or remove is decided from the item's state at tap time, not from the glyph
            // currently drawn.
            if (item.IsUploading)
                CancelTapped?.Invoke(this, item);
            else
                RemoveTapped?.Invoke(this, item);
        };
        _actionButton.GestureRecognizers.Add(actionTap);

        _root = new HorizontalStackLayout
        {
            _statusIconHost,
            _progressHost,
            _actionButton,
        };
        _root.HorizontalOptions = LayoutOptions.End;

        HorizontalOptions = LayoutOptions.End;
        Content = _root;

        // Run once here so the view is sized and shows the empty-item state before any Item is
        // bound.
        ApplySizing();
        RefreshVisualState();

        // While off the page the view stops listening to its item, and listens again when it comes back.
        Loaded += (_, _) =>
        {
            if (_subscribedItem is not null)
            {
                // Removing before adding keeps exactly one handler attached, even when
                // OnItemChanged already subscribed while the view was off the page or Loaded fires
                // twice.
                _subscribedItem.PropertyChanged -= OnItemPropertyChanged;
                _subscribedItem.PropertyChanged += OnItemPropertyChanged;
            }
            // Picks up any item changes missed while unsubscribed.
            RefreshVisualState();
        };
        Unloaded += (_, _) =>
        {
            // Detaching lets the item drop its delegate to this view while the view is off the
            // page. The field is kept so Loaded can reattach.
            if (_subscribedItem is not null)
                _subscribedItem.PropertyChanged -= OnItemPropertyChanged;
        };
    }

    /// <summary>
    /// Detaches from the previous item before attaching to the new one, so at most one item can
    /// trigger refreshes. A null value leaves nothing subscribed and shows the empty state.
    /// </summary>
    private static void OnItemChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        if (bindable is not UploadFileActionsView view)
            return;

        if (view._subscribedItem is not null)
            view._subscribedItem.PropertyChanged -= view.OnItemPropertyChanged;

        view._subscribedItem = newValue as UploadFileItem;

        if (view._subscribedItem is not null)
            view._subscribedItem.PropertyChanged += view.OnItemPropertyChanged;

        view.RefreshVisualState();
    }

    private void OnItemPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Posting to the main thread lets the item raise changes from any thread. Any property
        // change, relevant or not, triggers a full refresh.
        MainThread.BeginInvokeOnMainThread(RefreshVisualState);
    }

    private static void OnCompactChanged(BindableObject bindable, object? oldValue, object? newValue)
    {
        if (bindable is UploadFileActionsView view)
            view.ApplySizing();
    }

    private void ApplySizing()
    {
        double buttonSize = Compact ? CompactButtonSize : NormalButtonSize;
        double iconSize = Compact ? CompactIconFontSize : NormalIconFontSize;
        double ringSize = Compact ? CompactRingSize : NormalRingSize;

        _statusIconHost.WidthRequest = buttonSize;
        _statusIconHost.HeightRequest = buttonSize;
        _statusIcon.FontSize = iconSize;

        _progressHost.WidthRequest = ringSize;
        _progressHost.HeightRequest = ringSize;
        _progressRing.WidthRequest = ringSize;
        _progressRing.HeightRequest = ringSize;
        _progressLabel.FontSize = Compact ? 8 : 9;

        _actionButton.WidthRequest = buttonSize;
        _actionButton.HeightRequest = buttonSize;
        _actionIcon.FontSize = iconSize;

        _root.Spacing = Compact ? CompactSpacing : NormalSpacing;
        // Compact adds 4 horizontal and 3 vertical padding; normal mode uses none.
        _root.Padding = Compact ? new Thickness(4, 3) : new Thickness(0);
    }

    /// <summary>
    /// Rebuilds every visual from the current Item. With no item, it hides the progress, shows the
    /// remove glyph, clears the status icon and restores the default colors.
    /// </summary>
    private void RefreshVisualState()
    {
        var item = Item;
        if (item is null)
        {
            _progressHost.IsVisible = false;
            _actionIcon.Text = ActionRemoveGlyph;
            _statusIcon.Text = null;
            _statusIcon.SetAppThemeColor(Label.TextColorProperty, (Color)Application.Current!.Resources["TextMutedLight"], (Color)Application.Current.Resources["TextMutedDark"]);
            _actionIcon.SetAppThemeColor(Label.TextColorProperty, (Color)Application.Current.Resources["DangerLight"], (Color)Application.Current.Resources["DangerDark"]);
            return;
        }

        Color dangerColor = (Color)Application.Current!.Resources["DangerLight"];
        Color dangerColorDark = (Color)Application.Current.Resources["DangerDark"];
        Color warningColor = (Color)Application.Current.Resources["WarningLight"];
        Color warningColorDark = (Color)Application.Current.Resources["WarningDark"];
        Color normalColor = (Color)Application.Current.Resources["TextMutedLight"];
        Color normalColorDark = (Color)Application.Current.Resources["TextMutedDark"];

        // An error outranks the file type: the warning glyph replaces the type icon whatever the
        // extension.
        if (item.HasError)
        {
            _statusIcon.Text = WarningGlyph;
            _statusIcon.SetAppThemeColor(Label.TextColorProperty, warningColor, warningColorDark);
        }
        else
        {
            // A missing FileInfo is classified as an empty extension. The group and its glyph come
            // from the classifier and the glyph table.
            FileTypeGroup category = FileTypeClassifier.Classify(item.FileInfo?.Extension ?? string.Empty);
            _statusIcon.Text = FileTypeGlyphs.Get(category);
            _statusIcon.SetAppThemeColor(Label.TextColorProperty, normalColor, normalColorDark);
        }

        _progressHost.IsVisible = item.IsUploading;
        // The ring and label are updated even while hidden, so they keep the last value. The "0"
        // format rounds to a whole number, so 42.6 would show "43%".
        _progressRing.Progress = item.Progress;
        _progressLabel.Text = $"{item.Progress:0}%";

        // While uploading, the button shows cancel in warning colors; otherwise it shows remove in
        // danger colors.
        _actionIcon.Text = item.IsUploading ? ActionCancelGlyph : ActionRemoveGlyph;
        _actionIcon.SetAppThemeColor(
            Label.TextColorProperty,
            item.IsUploading ? warningColor : dangerColor,
            item.IsUploading ? warningColorDark : dangerColorDark);
    }
}

/*
 * Renders one plan option as a card whose labels, stripe tint, border emphasis and dimensions are
 * driven by bindable properties. Each property change is routed to one of three refresh methods:
 * content properties rewrite the labels and stripe, the current and selected flags restyle the
 * halo and card border, and the scale factor resizes every measured element from fixed base
 * values. Border colors come from theme-keyed application resources. The view re-reads them on
 * load and on each app theme change, for as long as it stays loaded.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace LannoTro.Controls;

/// <summary>
/// Reusable plan card: an accent-colored stripe down the left edge, a
/// two-line text stack (title + extras), a price label on the right, a
/// translucent halo ring when this plan equals the user's current plan,
/// and a stronger border when this card is the selected one. Border colors
/// are resolved from the app's theme resources so they track the live theme.
/// </summary>
public partial class PlanCardView : ContentView
{
    /// <summary>
    /// Base sizes at a scale of 1.0. ApplyScale multiplies each by the current factor, so these
    /// values are never changed directly.
    /// </summary>
    private const double BaseHaloThickness = 7;
    private const double BaseHaloRadius = 20;
    private const double BaseCardMargin = 4;
    private const double BaseCardRadius = 16;
    private const double BaseStripeWidth = 8;
    private static readonly Thickness BaseTextPadding = new(14, 10, 14, 10);
    private static readonly Thickness BasePricePadding = new(8, 10, 14, 10);
    private const double BaseTitleFont = 16;
    private const double BaseExtraFont = 12;
    private const double BasePriceFont = 17;
    private const double BaseTextSpacing = 1;

    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(nameof(Title), typeof(string), typeof(PlanCardView), string.Empty,
            propertyChanged: OnContentChanged);

    public static readonly BindableProperty FreeExtraTextProperty =
        BindableProperty.Create(nameof(FreeExtraText), typeof(string), typeof(PlanCardView), string.Empty,
            propertyChanged: OnContentChanged);

    public static readonly BindableProperty PriceTextProperty =
        BindableProperty.Create(nameof(PriceText), typeof(string), typeof(PlanCardView), string.Empty,
            propertyChanged: OnContentChanged);

    public static readonly BindableProperty AccentColorProperty =
        BindableProperty.Create(nameof(AccentColor), typeof(Color), typeof(PlanCardView), Colors.Gray,
            propertyChanged: OnContentChanged);

    public static readonly BindableProperty IsCurrentProperty =
        BindableProperty.Create(nameof(IsCurrent), typeof(bool), typeof(PlanCardView), false,
            propertyChanged: OnStateChanged);

    public static readonly BindableProperty IsSelectedProperty =
        BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(PlanCardView), false,
            propertyChanged: OnStateChanged);

    public static readonly BindableProperty UiScaleProperty =
        BindableProperty.Create(nameof(UiScale), typeof(double), typeof(PlanCardView), 1.0,
            propertyChanged: OnScaleChanged);

    /// <summary>
    /// The three refresh calls give the XAML elements a complete initial look before any bindings
    /// arrive. Scale is applied as 1.0, which matches the property's default.
    /// </summary>
    public PlanCardView()
    {
        InitializeComponent();
        ApplyContent();
        ApplyState();
        ApplyScale(1.0);

        // The theme handler is attached on Loaded and detached on Unloaded. This keeps the
        // application-wide event from holding a reference to a card that has left the visual tree.
        Loaded += (_, _) =>
        {
            if (Application.Current != null)
                Application.Current.RequestedThemeChanged += OnThemeChanged;
            ApplyState(); // re-resolve accent colors against the live theme
        };
        Unloaded += (_, _) =>
        {
            if (Application.Current != null)
                Application.Current.RequestedThemeChanged -= OnThemeChanged;
        };
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string FreeExtraText
    {
        get => (string)GetValue(FreeExtraTextProperty);
        set => SetValue(FreeExtraTextProperty, value);
    }

    public string PriceText
    {
        get => (string)GetValue(PriceTextProperty);
        set => SetValue(PriceTextProperty, value);
    }

    public Color AccentColor
    {
        get => (Color)GetValue(AccentColorProperty);
        set => SetValue(AccentColorProperty, value);
    }

    public bool IsCurrent
    {
        get => (bool)GetValue(IsCurrentProperty);
        set => SetValue(IsCurrentProperty, value);
    }

    public bool IsSelected
    {
        get => (bool)GetValue(IsSelectedProperty);
        set => SetValue(IsSelectedProperty, value);
    }

    public double UiScale
    {
        get => (double)GetValue(UiScaleProperty);
        set => SetValue(UiScaleProperty, value);
    }

    /// <summary>
    /// Each callback casts the sender back to the card. The scale callback passes the new value
    /// straight through instead of reading UiScale again.
    /// </summary>
    private static void OnContentChanged(BindableObject b, object o, object n) => ((PlanCardView)b).ApplyContent();
    private static void OnStateChanged(BindableObject b, object o, object n) => ((PlanCardView)b).ApplyState();
    private static void OnScaleChanged(BindableObject b, object o, object n) => ((PlanCardView)b).ApplyScale((double)n);

    private void OnThemeChanged(object? sender, AppThemeChangedEventArgs e) => ApplyState();

    private void ApplyContent()
    {
        TitleLabel.Text = Title;
        ExtraLabel.Text = FreeExtraText;
        PriceLabel.Text = PriceText;
        Stripe.Color = AccentColor; // per-plan accent is the one stripe tint set in code, not a resource
    }

    /// <summary>
    /// A Token lookup runs on every call, even from the constructor. It therefore requires
    /// Application.Current and all six color keys to exist as Color resources.
    /// </summary>
    private void ApplyState()
    {
        HaloBorder.IsVisible = IsCurrent;
        // The halo stroke is refreshed even while the halo is hidden, so it already has the
        // live-theme color when IsCurrent turns true.
        HaloBorder.Stroke = Token("AccentLight", "AccentDark");

        // Selection takes precedence over current-plan status: a card that is both gets the strong
        // 3-unit border, not the 2-unit one. These stroke widths are not multiplied by UiScale.
        if (IsSelected)
        {
            CardBorder.Stroke = Token("AccentStrongLight", "AccentStrongDark");
            CardBorder.StrokeThickness = 3;
        }
        else if (IsCurrent)
        {
            CardBorder.Stroke = Token("AccentLight", "AccentDark");
            CardBorder.StrokeThickness = 2;
        }
        else
        {
            CardBorder.Stroke = Token("BorderStrongLight", "BorderStrongDark");
            CardBorder.StrokeThickness = 1.5;
        }
    }

    /// <summary>
    /// With s = 1.5, the halo becomes 10.5 thick with a radius of 30, the stripe column 12 wide,
    /// and the title font 24. Shapes are replaced rather than edited because each RoundRectangle is
    /// built with a fixed radius.
    /// </summary>
    private void ApplyScale(double s)
    {
        HaloBorder.StrokeThickness = BaseHaloThickness * s;
        HaloBorder.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(BaseHaloRadius * s) };

        CardBorder.Margin = new Thickness(BaseCardMargin * s);
        CardBorder.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(BaseCardRadius * s) };

        // This assumes the grid's first column holds the accent stripe. Its width is set in
        // absolute units.
        CardGrid.ColumnDefinitions[0].Width = new GridLength(BaseStripeWidth * s);

        TextStack.Padding = ScaleThickness(BaseTextPadding, s);
        TextStack.Spacing = BaseTextSpacing * s;

        TitleLabel.FontSize = BaseTitleFont * s;
        ExtraLabel.FontSize = BaseExtraFont * s;

        PriceLabel.Padding = ScaleThickness(BasePricePadding, s);
        PriceLabel.FontSize = BasePriceFont * s;
    }

    /// <summary>
    /// Every side is scaled independently. For example, the text padding (14, 10, 14, 10) at s = 2
    /// becomes (28, 20, 28, 20).
    /// </summary>
    private static Thickness ScaleThickness(Thickness t, double s) => new(t.Left * s, t.Top * s, t.Right * s, t.Bottom * s);

    /// <summary>
    /// Resolve a theme-picked application color resource to its current value.
    /// </summary>
    private static Color Token(string lightKey, string darkKey) =>
        (Color)Application.Current!.Resources[Application.Current.RequestedTheme == AppTheme.Dark ? darkKey : lightKey];
}

/*
 * Shows a coupon whose view model is refreshed each time the page appears, and keeps the QR host a
 * square sized to the scroll viewport, recomputed on appearing and on viewport size changes.
 */
using LannoTro.Controls;
using LannoTro.ViewModels;

namespace LannoTro.Views;

public partial class CouponView : AppContentPage
{
    private const double ContentPaddingHorizontal = 56;
    private const double ContentPaddingVertical = 64;
    private const double QrBorderPadding = 24;
    private const double ContentSpacing = 20;
    private const double LabelHeightFallback = 24;
    private const double MinQrSide = 140;
    private const double MaxQrSide = 480;
    private const double QrAreaFraction = 0.5;

    private readonly CouponViewModel _viewModel;

    public CouponView(CouponViewModel viewModel)
    {
        InitializeComponent();

        _viewModel = viewModel;
        BindingContext = viewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _viewModel.Refresh();
        UpdateQrSize();
    }

    private void OnViewportSizeChanged(object? sender, EventArgs e)
    {
        UpdateQrSize();
    }

    private void UpdateQrSize()
    {
        var availableWidth = RootScrollView.Width;
        var availableHeight = RootScrollView.Height;

        // Before the first layout these sizes are not positive, so sizing waits for a later size
        // change.
        if (availableWidth <= 0 || availableHeight <= 0)
            return;

        var labelHeight = CouponLabel.Height > 0 ? CouponLabel.Height : LabelHeightFallback;
        var maxQrWidth = availableWidth - ContentPaddingHorizontal - QrBorderPadding;
        var maxQrHeight = availableHeight - ContentPaddingVertical - QrBorderPadding - labelHeight - ContentSpacing;
        // The square is half the smaller free dimension, clamped to 140–480. Example: for a
        // 400×800 viewport with a 24-high label, width gives 320 and height 668, so the side is
        // 160.
        var qrSide = Math.Clamp(Math.Min(maxQrWidth, maxQrHeight) * QrAreaFraction, MinQrSide, MaxQrSide);

        // Differences under half a unit leave the request unchanged, avoiding needless relayout.
        if (Math.Abs(CouponQrHost.WidthRequest - qrSide) < 0.5)
            return;

        CouponQrHost.WidthRequest = qrSide;
        CouponQrHost.HeightRequest = qrSide;
    }

    private async void OnBackTapped(object? sender, TappedEventArgs e)
    {
        if (Shell.Current is not null)
            await Shell.Current.GoToAsync("..");
    }
}

/*
 * Code-behind for a chat-style upload page. The constructor binds the injected view model, reads
 * the stored left-hand mirror setting to set the composer row direction, and wires push-to-talk on
 * the mic button and auto-scroll on the chat list. Showing the page collapses the bottom bar and
 * starts the view model's flow, and hiding it expands the bar again.
 */
using Microsoft.Extensions.DependencyInjection;
using LannoTro.ViewModels;

namespace LannoTro.Views;

public partial class UploadView : Controls.AppContentPage
{
    private readonly UploadViewModel _viewModel;

    public UploadView(UploadViewModel viewModel) : base(true, "Upload")
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = viewModel;

        // Apply left-hand mirror layout: reverses composer row direction.
        var settings = Microsoft.Maui.IPlatformApplication.Current.Services
            .GetRequiredService<ObleVex.Core.Services.ILocalSettingsStore>();
        // A missing setting reads as false, so the composer keeps the normal Row order.
        bool mirror = settings.Get("MirrorForLeftHand", false);
        ComposerLayout.Direction = mirror ? Microsoft.Maui.Layouts.FlexDirection.RowReverse
                                          : Microsoft.Maui.Layouts.FlexDirection.Row;
        // Pointer events are attached in the handler callback because the native view only exists
        // once a handler is set.
        MicButtonBorder.HandlerChanged += OnMicButtonBorderHandlerChanged;

        // Auto-scroll whenever the StackLayout re-measures.
        ChatStackLayout.SizeChanged += OnChatStackLayoutSizeChanged;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        CollapseBottomBar(animate: true);
        _viewModel.EnsureFlowStarted();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ExpandBottomBar(animate: true);
    }

    private async void OnFilesReadyLinkTapped(object sender, Microsoft.Maui.Controls.TappedEventArgs e)
    {
        // Both view-model calls run before GoToAsync, so they are in place when the page leaves
        // for the file grid route.
        _viewModel.PrepareFileGridNavigation();
        _viewModel.SuppressNextCleanup();
        await Microsoft.Maui.Controls.Shell.Current.GoToAsync("UploadFileGrid");
    }

    private async void OnRestartLinkTapped(object sender, Microsoft.Maui.Controls.TappedEventArgs e)
    {
        await _viewModel.RestartCycleAsync();
    }

    private async void OnStopUploadTapped(object sender, Microsoft.Maui.Controls.TappedEventArgs e)
    {
        await _viewModel.ConfirmAndStopUploadAsync();
    }

    private async void OnMicPressed()
    {
        // A press is ignored while voice or the composer is unavailable, but a release still calls
        // stop.
        if (!_viewModel.IsVoiceAllowed || !_viewModel.IsComposerEnabled)
        {
            return;
        }

        await _viewModel.StartListeningCommand.ExecuteAsync(null);
    }

    private async void OnMicReleased()
    {
        // This is read before stopping, so the 200 ms vibration fires only when a listening
        // session was really ended. Devices without vibration skip it silently.
        bool wasListening = _viewModel.IsListening;
        await _viewModel.StopListeningCommand.ExecuteAsync(null);

        if (wasListening)
        {
            try
            {
                Microsoft.Maui.Devices.Vibration.Default.Vibrate(TimeSpan.FromMilliseconds(200));
            }
            catch (Microsoft.Maui.ApplicationModel.FeatureNotSupportedException) { }
        }
    }

    private void OnMicButtonBorderHandlerChanged(object? sender, EventArgs e)
    {
        if (MicButtonBorder.Handler?.PlatformView is not Microsoft.UI.Xaml.FrameworkElement element)
        {
            return;
        }

        element.PointerPressed += (s, args) => OnMicPressed();
        // Cancel and capture loss count as a release, so listening also ends when the pointer is
        // lost.
        element.PointerReleased += (s, args) => OnMicReleased();
        element.PointerCanceled += (s, args) => OnMicReleased();
        element.PointerCaptureLost += (s, args) => OnMicReleased();
    }

    private async void OnChatStackLayoutSizeChanged(object? sender, EventArgs e)
    {
        // Scrolling to the full content height shows the newest message after each re-measure.
        await ChatScrollView.ScrollToAsync(0, ChatScrollView.ContentSize.Height, animated: false);
    }
}

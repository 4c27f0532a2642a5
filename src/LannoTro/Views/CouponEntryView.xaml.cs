/*
 * Drives a coupon entry page's look and behavior from its view model: it colors the coupon field
 * and confirm button by code validity and busy state, keeps the focused field visible when the
 * on-screen keyboard opens or a desktop window resizes, and hosts a QR camera reader while the
 * view model reports scanning. Keyboard, view-model and, on desktop, size-change handlers are
 * attached in OnAppearing and detached in OnDisappearing, which also stops scanning and tears down
 * the camera. Changes to IsBusy, IsScanning, CouponText and IsCodeFormatValid route to
 * SetBusyState, the camera methods or the color updates.
 */
using LannoTro.Controls;
using LannoTro.Services;
using LannoTro.ViewModels;
using ZXing.Net.Maui;

namespace LannoTro.Views;

public partial class CouponEntryView : AppContentPage
{
    private readonly CouponEntryViewModel _viewModel;
    /// <summary>
    /// Set only when the coupon entry gains focus; the keyboard and resize handlers scroll to or
    /// refocus it.
    /// </summary>
    private View? _focusedField;
    /// <summary>
    /// Created lazily on the first desktop resize as a one-shot 50 ms timer.
    /// </summary>
    private IDispatcherTimer? _resizeFocusRestoreTimer;
    /// <summary>
    /// Non-null only while a reader sits in CameraHost, so repeated StartCamera or StopCamera calls
    /// do nothing.
    /// </summary>
    private CameraBarcodeReaderView? _reader;

    public CouponEntryView(CouponEntryViewModel viewModel) : base(false)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = viewModel;

        // Applies initial styling before any event arrives, treating the entry as unfocused.
        UpdateCouponEntryState(false);
        UpdateConfirmButtonColors();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        KeyboardVisibilityTracker.HeightChanged += OnKeyboardHeightChanged;
        _viewModel.PropertyChanged += OnViewModelPropertyChanged;

        if (DeviceInfo.Current.Idiom == DeviceIdiom.Desktop)
            SizeChanged += OnPageSizeChanged;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        KeyboardVisibilityTracker.HeightChanged -= OnKeyboardHeightChanged;
        _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        SizeChanged -= OnPageSizeChanged;
        _resizeFocusRestoreTimer?.Stop();
        // StopCamera is called directly because the property-change handler was just detached, so
        // an IsScanning change would no longer reach the page.
        _viewModel.StopScanning();
        StopCamera();
    }

    private void OnPageSizeChanged(object? sender, EventArgs e)
    {
        if (DeviceInfo.Current.Idiom != DeviceIdiom.Desktop) return;

        if (_resizeFocusRestoreTimer == null)
        {
            _resizeFocusRestoreTimer = Application.Current?.Dispatcher.CreateTimer();
            if (_resizeFocusRestoreTimer == null) return;

            _resizeFocusRestoreTimer.Interval = TimeSpan.FromMilliseconds(50);
            _resizeFocusRestoreTimer.IsRepeating = false;
            _resizeFocusRestoreTimer.Tick += OnResizeSettled;
        }
        // Restarting on every size change debounces a burst of resizes into one OnResizeSettled
        // call 50 ms after the last one.
        _resizeFocusRestoreTimer.Stop();
        _resizeFocusRestoreTimer.Start();
    }

    private void OnResizeSettled(object? sender, EventArgs e)
    {
        var fieldToRestore = _focusedField;
        // Skips a null field and a disabled one, such as the entry while SetBusyState has it
        // disabled.
        if (fieldToRestore is not { IsEnabled: true }) return;
        MainThread.BeginInvokeOnMainThread(() => fieldToRestore.Focus());
    }

    private void OnKeyboardHeightChanged(double heightDp)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // A height of 0 means the keyboard closed: e.g. 300 dp gives bottom padding 300 and
            // top-aligned content, while 0 removes the padding and recenters the form.
            bool keyboardUp = heightDp > 0;
            FormContent.VerticalOptions = keyboardUp ? LayoutOptions.Start : LayoutOptions.Center;
            RootScrollView.Padding = new Thickness(0, 0, 0, keyboardUp ? heightDp : 0);
            if (keyboardUp && _focusedField != null)
                await RootScrollView.ScrollToAsync(_focusedField, ScrollToPosition.MakeVisible, animated: true);
        });
    }

    private void OnCouponTextChanged(object? sender, TextChangedEventArgs e)
    {
        // Passes the entry's real focus state, since text can change without focus.
        UpdateCouponEntryState(CouponEntry.IsFocused);
        UpdateConfirmButtonColors();
    }

    private void OnCouponFocused(object? sender, FocusEventArgs e)
    {
        _focusedField = CouponEntry;
        UpdateCouponEntryState(true);
    }

    private void OnCouponUnfocused(object? sender, FocusEventArgs e) =>
        UpdateCouponEntryState(false);

    private void OnCouponCompleted(object? sender, EventArgs e)
    {
        // Checking CanExecute first keeps the Completed key from running a disabled command.
        if (_viewModel.ConfirmCommand.CanExecute(null))
            _viewModel.ConfirmCommand.Execute(null);
    }

    private void UpdateCouponEntryState(bool isFocused)
    {
        // Empty text uses a focus or neutral border, invalid text the danger tokens, valid text
        // the success tokens; non-empty text takes the border color too.
        bool isEmpty = string.IsNullOrEmpty(CouponEntry.Text);
        Color borderColor;

        if (isEmpty)
        {
            borderColor = isFocused
                ? Token("FocusLight", "FocusDark")
                : Token("BorderStrongLight", "BorderStrongDark");
        }
        else if (!_viewModel.IsCodeFormatValid)
        {
            borderColor = Token("DangerLight", "DangerDark");
        }
        else
        {
            borderColor = Token("SuccessLight", "SuccessDark");
        }

        CouponBorder.Stroke = borderColor;
        CouponEntry.TextColor = isEmpty
            ? Token("TextPrimaryLight", "TextPrimaryDark")
            : borderColor;
    }

    private void OnViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(CouponEntryViewModel.IsBusy):
                SetBusyState(_viewModel.IsBusy);
                break;
            case nameof(CouponEntryViewModel.IsScanning):
                if (_viewModel.IsScanning) StartCamera(); else StopCamera();
                break;
            // Both properties fall through to the same restyle.
            case nameof(CouponEntryViewModel.CouponText):
            case nameof(CouponEntryViewModel.IsCodeFormatValid):
                UpdateCouponEntryState(CouponEntry.IsFocused);
                UpdateConfirmButtonColors();
                break;
        }
    }

    private void SetBusyState(bool isBusy)
    {
        ConfirmBusyIndicator.IsVisible = isBusy;
        ConfirmBusyIndicator.IsRunning = isBusy;
        CouponEntry.IsEnabled = !isBusy;
        // While busy the button shows disabled colors whatever the code's validity; leaving busy
        // recomputes them.
        if (isBusy)
        {
            ConfirmButton.BackgroundColor = Token("ButtonDisabledLight", "ButtonDisabledDark");
            ConfirmButton.TextColor = Token("TextMutedLight", "TextMutedDark");
        }
        else
        {
            UpdateConfirmButtonColors();
        }
    }

    private void UpdateConfirmButtonColors()
    {
        // Sets colors only, not IsEnabled; e.g. a valid code during a busy request still shows
        // disabled colors.
        bool enabled = _viewModel.IsCodeFormatValid && !_viewModel.IsBusy;
        ConfirmButton.BackgroundColor = enabled
            ? Token("AccentLight", "AccentDark")
            : Token("ButtonDisabledLight", "ButtonDisabledDark");
        ConfirmButton.TextColor = enabled
            ? Token("OnAccentLight", "OnAccentDark")
            : Token("TextMutedLight", "TextMutedDark");
    }

    private void StartCamera()
    {
        if (_reader != null) return;
        _reader = new CameraBarcodeReaderView
        {
            Options = new BarcodeReaderOptions
            {
                Formats = BarcodeFormat.QrCode,
                AutoRotate = true,
                Multiple = false
            },
            IsDetecting = true,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill
        };
        // Detection results arrive through this handler until StopCamera detaches it.
        _reader.BarcodesDetected += OnBarcodesDetected;
        CameraHost.Children.Add(_reader);
    }

    private void StopCamera()
    {
        if (_reader == null) return;
        _reader.IsDetecting = false;
        _reader.BarcodesDetected -= OnBarcodesDetected;
        CameraHost.Children.Remove(_reader);
        // Disconnecting the handler after removal releases the platform view; clearing _reader
        // lets the next StartCamera build a fresh reader.
        _reader.Handler?.DisconnectHandler();
        _reader = null;
    }

    private void OnBarcodesDetected(object? sender, BarcodeDetectionEventArgs e)
    {
        // Only the first result is used; null results or an empty value are ignored.
        var value = e.Results?.FirstOrDefault()?.Value;
        if (string.IsNullOrEmpty(value)) return;
        // Hands the value to the view model on the main thread.
        MainThread.BeginInvokeOnMainThread(async () =>
            await _viewModel.HandleScannedValueAsync(value));
    }

    private static Color Token(string lightKey, string darkKey)
    {
        // The theme is read on each call, so colors already set do not change with the theme until
        // the next update.
        bool isDark = Application.Current?.RequestedTheme == AppTheme.Dark;
        // The cast throws if the key is missing or its resource is not a Color.
        return (Color)Application.Current!.Resources[isDark ? darkKey : lightKey];
    }
}

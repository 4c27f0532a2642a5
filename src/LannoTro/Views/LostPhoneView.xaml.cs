/*
 * Code-behind for a two-field form (PUK and mobile number) that colours each field from the view
 * model's validity flags, greys the primary button while the form is invalid or busy, and keeps
 * the focused field reachable above the software keyboard. Text and focus events go through
 * UpdatePukState or UpdateMobileState into UpdateEntryState, and PropertyChanged notifications
 * from the view model drive the busy state, the button colours and the mobile border. Handlers are
 * attached in OnAppearing and detached in OnDisappearing. Keyboard scrolling and desktop focus
 * restore both use _focusedField.
 */
using Microsoft.Maui.Devices;
using ObleVex.Core.Models;
using LannoTro.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Dispatching;
using LannoTro.Services;
using LannoTro.ViewModels;
using System.ComponentModel;

namespace LannoTro.Views;

public partial class LostPhoneView : AppContentPage
{
    private readonly LostPhoneViewModel _viewModel;
    /// <summary>
    /// Set by the focus handlers and never cleared on unfocus, so it holds the last field that had
    /// focus.
    /// </summary>
    private View? _focusedField;
    /// <summary>
    /// Created on the first desktop resize and reused after that.
    /// </summary>
    private IDispatcherTimer? _resizeFocusRestoreTimer;

    public LostPhoneView(LostPhoneViewModel viewModel) : base(true)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = viewModel;
        // Both fields start untouched and unfocused, so their borders are neutral whatever
        // validity is passed, and the button starts with disabled colours.
        UpdateEntryState(PukEntry, PukBorder, false, true, false, false);
        UpdateEntryState(MobileEntry, MobileBorder, false, true, false, false);
        UpdatePrimaryButtonColors(false);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // These subscriptions match the removals in OnDisappearing, so the page reacts only while
        // it is shown.
        KeyboardVisibilityTracker.HeightChanged += OnKeyboardHeightChanged;
        _viewModel.PropertyChanged += OnViewModelPropertyChanged;
        // This runs before the refresh calls so that entry and button colours read the flags as it
        // leaves them.
        _viewModel.PrepareOnAppearing();
        RefreshEntryStates();
        RecomputePrimaryButtonValidity();
        if (DeviceInfo.Current.Idiom == DeviceIdiom.Desktop)
            SizeChanged += OnPageSizeChanged;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        KeyboardVisibilityTracker.HeightChanged -= OnKeyboardHeightChanged;
        _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        // Stopping the timer keeps a pending tick from refocusing a field after the page has gone.
        SizeChanged -= OnPageSizeChanged;
        _resizeFocusRestoreTimer?.Stop();
    }

    // Restart a 50 ms settle timer on every size change; when it fires, restore focus.
    private void OnPageSizeChanged(object? sender, EventArgs e)
    {
        if (DeviceInfo.Current.Idiom != DeviceIdiom.Desktop)
            return;
        if (_resizeFocusRestoreTimer is null)
        {
            _resizeFocusRestoreTimer = Application.Current?.Dispatcher.CreateTimer();
            // With no current application there is no timer, and resizes are ignored.
            if (_resizeFocusRestoreTimer is null) return;
            _resizeFocusRestoreTimer.Interval = TimeSpan.FromMilliseconds(50);
            _resizeFocusRestoreTimer.IsRepeating = false;
            _resizeFocusRestoreTimer.Tick += OnResizeSettled;
        }
        // Stop followed by Start restarts the countdown, so a burst of size changes gives one tick
        // 50 ms after the last change.
        _resizeFocusRestoreTimer.Stop();
        _resizeFocusRestoreTimer.Start();
    }

    private void OnResizeSettled(object? sender, EventArgs e)
    {
        // Nothing is restored if no field has been focused yet or if the last one is disabled.
        if (_focusedField is not { IsEnabled: true } fieldToRestore)
            return;
        MainThread.BeginInvokeOnMainThread(() => fieldToRestore.Focus());
    }

    private void OnKeyboardHeightChanged(double heightDp)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // When the keyboard is visible the form anchors to the top so the
            // scroll viewport has a clear, unobstructed range to scroll within.
            bool keyboardVisible = heightDp > 0;
            FormContent.VerticalOptions = keyboardVisible ? LayoutOptions.Start : LayoutOptions.Center;

            // Bottom padding equal to the keyboard height lets content hidden behind it scroll
            // into view; for example, a 300 dp keyboard adds 300 dp, and height 0 removes the
            // padding.
            RootScrollView.Padding = new Thickness(0, 0, 0, keyboardVisible ? heightDp : 0);

            // The scroll comes after the padding change, so the extra range already exists.
            if (keyboardVisible && _focusedField is not null)
                await RootScrollView.ScrollToAsync(_focusedField, ScrollToPosition.MakeVisible, animated: true);
        });
    }

    private void OnPukTextChanged(object? sender, TextChangedEventArgs e)
    {
        // A field counts as touched only while its text is non-empty, so clearing it returns the
        // border to the focus or neutral colour.
        UpdatePukState(PukEntry.IsFocused);
        RecomputePrimaryButtonValidity();
    }

    private void OnPukFocused(object? sender, FocusEventArgs e)
    {
        _focusedField = PukEntry;
        UpdatePukState(true);
    }

    private void OnPukUnfocused(object? sender, FocusEventArgs e)
    {
        UpdatePukState(false);
    }

    private void OnPukEntry_Completed(object? sender, EventArgs e)
    {
        // Return key / Go button on the software keyboard advances focus to
        // the next logical field instead of committing the value.
        MobileEntry.Focus();
    }

    private void UpdatePukState(bool isFocused)
    {
        UpdateEntryState(
            PukEntry,
            PukBorder,
            _viewModel.IsPukLocalValid,
            isOtherwiseValid: true,
            isTouched: !string.IsNullOrEmpty(PukEntry.Text),
            isFocused);
    }

    private void OnMobileTextChanged(object? sender, TextChangedEventArgs e)
    {
        UpdateMobileState(MobileEntry.IsFocused);
        RecomputePrimaryButtonValidity();

        // The lookup fires on every change once the text reaches 9 characters, so typing a tenth
        // character triggers it again.
        if ((e.NewTextValue?.Length ?? 0) >= 9)
            _viewModel.CheckMobileNumberWhileFocusedCommand.Execute(null);
    }

    private void OnMobileFocused(object? sender, FocusEventArgs e)
    {
        _focusedField = MobileEntry;
        UpdateMobileState(true);
    }

    private void OnMobileUnfocused(object? sender, FocusEventArgs e)
    {
        UpdateMobileState(false);
    }

    private void OnMobileEntry_Completed(object? sender, EventArgs e)
    {
        // Pressing return in the last field submits only when the command allows it.
        if (_viewModel.PrimaryActionCommand.CanExecute(null))
            _viewModel.PrimaryActionCommand.Execute(null);
    }

    private void UpdateMobileState(bool isFocused)
    {
        UpdateEntryState(
            MobileEntry,
            MobileBorder,
            _viewModel.IsMobileLocalValid,
            _viewModel.IsMobileNumberValidInDb,
            isTouched: !string.IsNullOrEmpty(MobileEntry.Text),
            isFocused);
    }

    private void RefreshEntryStates()
    {
        UpdatePukState(PukEntry.IsFocused);
        UpdateMobileState(MobileEntry.IsFocused);
    }

    private void RecomputePrimaryButtonValidity()
    {
        UpdatePrimaryButtonColors(_viewModel.IsFormValid);
    }

    private void UpdatePrimaryButtonColors(bool isValid)
    {
        PrimaryButton.BackgroundColor = isValid
            ? Token("AccentLight", "AccentDark")
            : Token("ButtonDisabledLight", "ButtonDisabledDark");
        PrimaryButton.TextColor = isValid
            ? Token("OnAccentLight", "OnAccentDark")
            : Token("TextMutedLight", "TextMutedDark");
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Properties other than these three are ignored.
        if (e.PropertyName == nameof(LostPhoneViewModel.IsBusy))
            SetBusyState(_viewModel.IsBusy);
        else if (e.PropertyName == nameof(LostPhoneViewModel.IsFormValid))
            RecomputePrimaryButtonValidity();
        else if (e.PropertyName == nameof(LostPhoneViewModel.IsMobileNumberValidInDb))
            // Re-evaluate the mobile border whenever the async DB check completes.
            UpdateMobileState(MobileEntry.IsFocused);
    }

    private void SetBusyState(bool isBusy)
    {
        PrimaryBusyIndicator.IsVisible = isBusy;
        PrimaryBusyIndicator.IsRunning = isBusy;

        PukEntry.IsReadOnly = isBusy;
        MobileEntry.IsReadOnly = isBusy;
        PrimaryButton.IsEnabled = !isBusy;
        AbandonTapArea.IsEnabled = !isBusy;

        // While busy, the button is grey whatever the form validity; when busy ends, the colours
        // are recomputed from IsFormValid.
        if (isBusy)
        {
            PrimaryButton.BackgroundColor = Token("ButtonDisabledLight", "ButtonDisabledDark");
            PrimaryButton.TextColor = Token("TextMutedLight", "TextMutedDark");
        }
        else
        {
            RecomputePrimaryButtonValidity();
        }

        AbandonLabel.TextColor = isBusy
            ? Token("TextMutedLight", "TextMutedDark")
            : Token("TextSecondaryLight", "TextSecondaryDark");
    }

    /// <summary>
    /// Picks the first matching case: untouched gives the focus or neutral colour; locally invalid
    /// gives danger; locally valid but otherwise invalid gives warning; otherwise success. For
    /// example, a locally valid mobile number that IsMobileNumberValidInDb rejects shows warning.
    /// Once touched, the text takes the border colour.
    /// </summary>
    private Color UpdateEntryState(BorderlessEntry entry, Border border, bool isLocalValid, bool isOtherwiseValid, bool isTouched, bool isFocused)
    {
        Color borderColor;

        if (!isTouched)
        {
            borderColor = isFocused
                ? Token("FocusLight", "FocusDark")
                : Token("BorderStrongLight", "BorderStrongDark");
        }
        else if (!isLocalValid)
        {
            borderColor = Token("DangerLight", "DangerDark");
        }
        else if (!isOtherwiseValid)
        {
            borderColor = Token("WarningLight", "WarningDark");
        }
        else
        {
            borderColor = Token("SuccessLight", "SuccessDark");
        }

        border.Stroke = borderColor;

        entry.TextColor = isTouched ? borderColor : Token("TextPrimaryLight", "TextPrimaryDark");

        return borderColor;
    }

    /// <summary>
    /// Any theme other than Dark uses the light key. The resource must exist and be a Color, or the
    /// cast fails.
    /// </summary>
    private static Color Token(string lightKey, string darkKey)
    {
        bool isDark = Application.Current?.RequestedTheme == AppTheme.Dark;
        return (Color)Application.Current!.Resources[isDark ? darkKey : lightKey];
    }
}

/*
 * Drives a page where the user enters their current password and a new mobile number, painting
 * each entry's border and text from the view model's validity flags and enabling the look of the
 * primary button to match. Entry focus and text events and the view model's PropertyChanged events
 * all lead into UpdateEntryState and RecomputePrimaryButtonValidity. OnAppearing attaches the
 * keyboard, view-model and desktop resize handlers, and OnDisappearing detaches them.
 * _focusedField is shared by the focus handlers, the keyboard handler and the resize timer, so the
 * last entry the user focused is the one scrolled into view or given focus again.
 */
using System.ComponentModel;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using LannoTro.ViewModels;
using LannoTro.Controls;
using LannoTro.Services;

namespace LannoTro.Views;

public partial class ChangeMobileNumberView : AppContentPage
{
    private const string EyeSlashGlyph = "\uF070";
    private const string EyeGlyph = "\uF06E";
    private readonly ChangeMobileNumberViewModel _viewModel;
    /// <summary>
    /// Set when an entry gains focus and never cleared on unfocus, so it names the most recently
    /// focused entry even after focus has moved away.
    /// </summary>
    private View? _focusedField;
    /// <summary>
    /// Created on the first desktop size change and reused afterwards as a one-shot debounce timer.
    /// </summary>
    private IDispatcherTimer? _resizeFocusRestoreTimer;
    public ChangeMobileNumberView(ChangeMobileNumberViewModel viewModel) : base(true)
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = viewModel;
        // Text is still empty here, so both entries get the untouched, unfocused border color
        // before any view model data is read.
        SetCurrentPasswordState(isFocused: false);
        UpdateEntryState(
            MobileEntry,
            MobileBorder,
            isValid: false,
            isTouched: false,
            isFocused: false);
        // Reads IsFormValid directly because the PropertyChanged subscription is not attached
        // until OnAppearing.
        UpdatePrimaryButtonColors(_viewModel.IsFormValid);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        KeyboardVisibilityTracker.HeightChanged += OnKeyboardHeightChanged;
        // Subscribing before PrepareOnAppearing lets any property changes it raises reach
        // OnViewModelPropertyChanged.
        _viewModel.PropertyChanged += OnViewModelPropertyChanged;
        _viewModel.PrepareOnAppearing();
        SetCurrentPasswordState(isFocused: false);
        // This overload passes local format validity and the database check separately and counts
        // the entry as touched once it holds any text, re-applying state after PrepareOnAppearing
        // may have changed those flags.
        UpdateEntryState(
            MobileEntry,
            MobileBorder,
            _viewModel.IsMobileLocalValid,
            _viewModel.IsMobileNumberValidInDb,
            !string.IsNullOrEmpty(MobileEntry.Text),
            isFocused: false);
        RecomputePrimaryButtonValidity();
        if (DeviceInfo.Current.Idiom == DeviceIdiom.Desktop)
        {
            // Only desktop subscribes, but OnDisappearing removes the handler everywhere, because
            // removing a handler that was never added does nothing.
            SizeChanged += OnPageSizeChanged;
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        KeyboardVisibilityTracker.HeightChanged -= OnKeyboardHeightChanged;
        _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        SizeChanged -= OnPageSizeChanged;
        // Stopping the timer keeps a pending tick from focusing an entry on a page that is no
        // longer shown.
        _resizeFocusRestoreTimer?.Stop();
    }

    /// <summary>
    /// Restores focus to the entry the user was typing into once a desktop window resize settles.
    /// </summary>
    private void OnPageSizeChanged(object? sender, EventArgs e)
    {
        if (DeviceInfo.Current.Idiom != DeviceIdiom.Desktop)
        {
            return;
        }

        if (_resizeFocusRestoreTimer is null)
        {
            // With no current application there is no timer, and the method returns without
            // debouncing; the next size change tries to create one again.
            _resizeFocusRestoreTimer = Application.Current?.Dispatcher.CreateTimer();
            if (_resizeFocusRestoreTimer is null)
            {
                return;
            }

            _resizeFocusRestoreTimer.Interval = TimeSpan.FromMilliseconds(50);
            _resizeFocusRestoreTimer.IsRepeating = false;
            _resizeFocusRestoreTimer.Tick += OnResizeSettled;
        }

        // Restarting on every size change debounces: events at 0, 20 and 40 ms produce a single
        // tick about 50 ms after the last one, near 90 ms.
        _resizeFocusRestoreTimer.Stop();
        _resizeFocusRestoreTimer.Start();
    }

    private void OnResizeSettled(object? sender, EventArgs e)
    {
        var fieldToRestore = _focusedField;
        // Skips when no entry has been focused yet or when the entry is disabled, as SetBusyState
        // does while a request runs.
        if (fieldToRestore is not { IsEnabled: true })
        {
            return;
        }

        MainThread.BeginInvokeOnMainThread(() =>
        {
            fieldToRestore.Focus();
        });
    }

    private void OnKeyboardHeightChanged(double heightDp)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // A height of zero is treated as the keyboard being hidden, which restores centered
            // content and removes the bottom padding.
            var keyboardVisible = heightDp > 0;
            FormContent.VerticalOptions = keyboardVisible ? LayoutOptions.Start : LayoutOptions.Center;
            // The ScrollView can exceed content only by the keyboard height. Growing that overscroll while the
            // content is centered would push its top above the scroll origin.
            RootScrollView.Padding = new Thickness(0, 0, 0, keyboardVisible ? heightDp : 0);
            // The scroll runs after the padding is set, so there is room to bring the focused
            // entry to the top above the keyboard.
            if (keyboardVisible && _focusedField is not null)
            {
                await RootScrollView.ScrollToAsync(_focusedField, ScrollToPosition.Start, animated: true);
            }
        });
    }

    private void OnPasswordFocused(object sender, FocusEventArgs e)
    {
        _focusedField = CurrentPasswordEntry;
        SetCurrentPasswordState(isFocused: true);
    }

    private void OnPasswordUnfocused(object sender, FocusEventArgs e)
    {
        SetCurrentPasswordState(isFocused: false);
    }

    private void OnPasswordTextChanged(object? sender, TextChangedEventArgs e)
    {
        // Passes the entry's current focus, so typing does not change the focus coloring.
        SetCurrentPasswordState(CurrentPasswordEntry.IsFocused);
    }

    private void SetCurrentPasswordState(bool isFocused)
    {
        // Any non-empty password counts as both valid and touched, so with no other check this
        // entry shows only the success, focus or neutral color, never danger or warning.
        var isCompleted = !string.IsNullOrEmpty(CurrentPasswordEntry.Text);
        var stateColor = UpdateEntryState(
            CurrentPasswordEntry,
            CurrentPasswordBorder,
            isValid: isCompleted,
            isTouched: isCompleted,
            isFocused: isFocused);
        // The visibility icon takes the same color as the border.
        ToggleIcon.TextColor = stateColor;
    }

    private void OnPasswordEntry_Completed(object? sender, EventArgs e)
    {
        // Move to Mobile Number field when Enter/Return is pressed in the Current Password entry
        MobileEntry.Focus();
    }

    private void TogglePasswordVisibility_Tapped(object? sender, EventArgs e)
    {
        CurrentPasswordEntry.IsPassword = !CurrentPasswordEntry.IsPassword;
        // The glyph follows the new masking state, showing EyeSlashGlyph while masked.
        ToggleIcon.Text = CurrentPasswordEntry.IsPassword ? EyeSlashGlyph : EyeGlyph;
    }

    private void OnMobileTextChanged(object? sender, TextChangedEventArgs e)
    {
        UpdateEntryState(
            MobileEntry,
            MobileBorder,
            _viewModel.IsMobileLocalValid,
            _viewModel.IsMobileNumberValidInDb,
            !string.IsNullOrEmpty(e.NewTextValue),
            isFocused: MobileEntry.IsFocused);
        RecomputePrimaryButtonValidity();

        // Auto-trigger validation after 9 characters entered
        if (e.NewTextValue?.Length >= 9)
        {
            // A null NewTextValue makes the comparison false. The check runs on every change at
            // nine or more characters, so typing a tenth character triggers it again.
            _viewModel.CheckMobileNumberWhileFocusedCommand.Execute(null);
        }
    }

    private void OnMobileFocused(object sender, FocusEventArgs e)
    {
        _focusedField = MobileEntry;
        UpdateEntryState(
            MobileEntry,
            MobileBorder,
            _viewModel.IsMobileLocalValid,
            _viewModel.IsMobileNumberValidInDb,
            !string.IsNullOrEmpty(MobileEntry.Text),
            isFocused: true);
    }

    private void OnMobileUnfocused(object sender, FocusEventArgs e)
    {
        UpdateEntryState(
            MobileEntry,
            MobileBorder,
            _viewModel.IsMobileLocalValid,
            _viewModel.IsMobileNumberValidInDb,
            !string.IsNullOrEmpty(MobileEntry.Text),
            isFocused: false);
    }
    
    private void OnMobileEntry_Completed(object? sender, EventArgs e)
    {
        // CanExecute guards Return so it only runs the command when the view model currently
        // allows it.
        if (_viewModel.PrimaryActionCommand.CanExecute(null))
            _viewModel.PrimaryActionCommand.Execute(null);
    }

    private void RecomputePrimaryButtonValidity()
    {
        UpdatePrimaryButtonColors(_viewModel.IsFormValid);
    }

    private void UpdatePrimaryButtonColors(bool isValid)
    {
        // Token picks the light or dark resource key for each color from the theme at the time of
        // the call.
        PrimaryButton.BackgroundColor = isValid ? Token("AccentLight", "AccentDark") : Token("ButtonDisabledLight", "ButtonDisabledDark");
        PrimaryButton.TextColor = isValid ? Token("OnAccentLight", "OnAccentDark") : Token("TextMutedLight", "TextMutedDark");
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // nameof gives just the member name, such as "IsBusy", which matches the name
        // PropertyChanged reports.
        if (e.PropertyName == nameof(_viewModel.IsBusy))
        {
            SetBusyState(_viewModel.IsBusy);
        }
        else if (e.PropertyName == nameof(_viewModel.IsFormValid))
        {
            RecomputePrimaryButtonValidity();
        }
        else if (e.PropertyName == nameof(_viewModel.IsMobileNumberValidInDb))
        {
            // Database existence check completed — refresh Mobile entry border immediately
            UpdateEntryState(
                MobileEntry,
                MobileBorder,
                _viewModel.IsMobileLocalValid,
                _viewModel.IsMobileNumberValidInDb,
                !string.IsNullOrEmpty(MobileEntry.Text),
                isFocused: MobileEntry.IsFocused);
            // The form validity can depend on the database result, so the button colors are
            // refreshed together with the border.
            RecomputePrimaryButtonValidity();
        }
    }

    /// <summary>
    /// Disables every input and the abandon link while busy. It forces the disabled button colors
    /// even when the form is valid, and after busy ends it restores them from IsFormValid.
    /// </summary>
    private void SetBusyState(bool isBusy)
    {
        PrimaryBusyIndicator.IsVisible = isBusy;
        PrimaryBusyIndicator.IsRunning = isBusy;
        PrimaryButton.IsEnabled = !isBusy;
        CurrentPasswordEntry.IsEnabled = !isBusy;
        MobileEntry.IsEnabled = !isBusy;
        AbandonTapArea.IsEnabled = !isBusy;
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
    /// The other-validity check is fixed to true, so once touched the entry can show only danger or
    /// success.
    /// </summary>
    private Color UpdateEntryState(
        BorderlessEntry entry,
        Border border,
        bool isValid,
        bool isTouched,
        bool isFocused)
    {
        return UpdateEntryState(
            entry,
            border,
            isLocalValid: isValid,
            isOtherwiseValid: true,
            isTouched,
            isFocused);
    }

    private Color UpdateEntryState(
        BorderlessEntry entry,
        Border border,
        bool isLocalValid,
        bool isOtherwiseValid,
        bool isTouched,
        bool isFocused)
    {
        // Example: for touched text with a valid local format but IsMobileNumberValidInDb false,
        // the local check passes and the other check fails, giving the warning color; untouched
        // and focused gives the focus color.
        var stateColor = !isTouched
            ? (isFocused ? Token("FocusLight", "FocusDark") : Token("BorderStrongLight", "BorderStrongDark"))
            // Local format issues win over the other validity checks.
            : !isLocalValid ? Token("DangerLight", "DangerDark")
            : !isOtherwiseValid ? Token("WarningLight", "WarningDark")
            : Token("SuccessLight", "SuccessDark");
        border.Stroke = stateColor;
        // Until touched, the text keeps the primary text color and only the border shows state.
        entry.TextColor = isTouched ? stateColor : Token("TextPrimaryLight", "TextPrimaryDark");
        return stateColor;
    }

    private static Color Token(string lightKey, string darkKey)
    {
        // A null Application.Current makes the comparison false, so the light key is used for the
        // lookup.
        var isDark = Application.Current?.RequestedTheme == AppTheme.Dark;
        return (Color)Application.Current!.Resources[isDark ? darkKey : lightKey];
    }
}

/*
 * Drives the change-password page's visuals from the view model's validity flags: each of the
 * three password entries gets a border, text and visibility-glyph color, and the primary button is
 * colored from IsFormValid and the busy state. Entry TextChanged and focus handlers recolor their
 * field, and view-model PropertyChanged events update the busy state and the button. The field
 * that last had focus is stored in _focusedField, which the mobile keyboard handler scrolls into
 * view and the desktop resize timer re-focuses. Event subscriptions are attached in OnAppearing
 * and removed in OnDisappearing, and all colors are read through Token from light or dark resource
 * keys.
 */
using System.ComponentModel;
using LannoTro.Controls;
using LannoTro.Services;
using LannoTro.ViewModels;

namespace LannoTro.Views;

public partial class ChangePasswordView : AppContentPage
{
    /// <summary>
    /// Shown on a toggle while its entry is masked (IsPassword true); EyeGlyph is shown while the
    /// text is visible.
    /// </summary>
    private const string EyeSlashGlyph = "\uF070";
    private const string EyeGlyph = "\uF06E";

    /// <summary>
    /// Kept as a typed reference, besides BindingContext, because the handlers read its validity
    /// flags and command directly.
    /// </summary>
    private readonly ChangePasswordViewModel _viewModel;

    /// <summary>
    /// Tracks which entry had focus most recently, so the soft-keyboard handler
    /// can scroll it into view and a window resize can re-focus it.
    /// </summary>
    private View? _focusedField;

    public ChangePasswordView(ChangePasswordViewModel viewModel) : base(true, null)
    {
        InitializeComponent();

        _viewModel = viewModel;
        BindingContext = viewModel;

        // Initial border state matches the unfocused, untouched design.
        SetCurrentPasswordState(false);
        UpdateEntryState(PasswordEntry, PasswordBorder, false, false, false);
        UpdateEntryState(ConfirmationPasswordEntry, ConfirmationPasswordBorder, false, false, false);
        // The button starts in the state the view model reports, not always in the disabled look.
        UpdatePrimaryButtonColors(_viewModel.IsFormValid);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Every += here has a matching -= in OnDisappearing, so a page that appears several times
        // does not stack duplicate handlers.
        KeyboardVisibilityTracker.HeightChanged += OnKeyboardHeightChanged;
        _viewModel.PropertyChanged += OnViewModelPropertyChanged;
        // Called after subscribing, so any PropertyChanged it raises synchronously already reaches
        // OnViewModelPropertyChanged.
        _viewModel.PrepareOnAppearing();

        // Re-apply visual state on every appear so the page never opens in a
        // half-restored visual state if INotifyPropertyChanged fired while the
        // view was hidden.
        SetCurrentPasswordState(false);
        UpdateEntryState(PasswordEntry, PasswordBorder, false, false, false);
        UpdateEntryState(ConfirmationPasswordEntry, ConfirmationPasswordBorder, false, false, false);
        UpdatePrimaryButtonColors(_viewModel.IsFormValid);

        // Attached only on desktop; the matching -= in OnDisappearing runs unconditionally, which
        // does nothing when no handler was attached.
        if (DeviceInfo.Current.Idiom == DeviceIdiom.Desktop)
            SizeChanged += OnPageSizeChanged;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        KeyboardVisibilityTracker.HeightChanged -= OnKeyboardHeightChanged;
        _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        SizeChanged -= OnPageSizeChanged;

        // Cancels a pending focus restore so the page does not re-focus a field after it has
        // disappeared.
        _resizeFocusRestoreTimer?.Stop();

        if (DeviceInfo.Current.Idiom == DeviceIdiom.Desktop)
        {
            Dispatcher.DispatchDelayed(TimeSpan.FromMilliseconds(5), () =>
            {
                CurrentPasswordEntry.Focus();
            });
        }
    }

    #region Focus-during-resize workaround (desktop)

    // On desktop, resizing the window can steal Entry focus. On every size change wait
    // for layout to settle before re-focusing the field that last had focus.
    private IDispatcherTimer? _resizeFocusRestoreTimer;

    /// <summary>
    /// Debounces resizes: every size change stops and restarts one 50 ms one-shot timer, so
    /// OnResizeSettled runs once, 50 ms after the last change. Example: size changes at 0, 20 and
    /// 40 ms give a single tick at about 90 ms.
    /// </summary>
    private void OnPageSizeChanged(object? sender, EventArgs e)
    {
        if (DeviceInfo.Current.Idiom != DeviceIdiom.Desktop)
            return;

        if (_resizeFocusRestoreTimer is null)
        {
            // Created lazily on the first resize; if no application dispatcher is available this
            // resize is skipped and the next one tries again.
            _resizeFocusRestoreTimer = Application.Current?.Dispatcher.CreateTimer();
            if (_resizeFocusRestoreTimer is null)
                return;

            _resizeFocusRestoreTimer.Interval = TimeSpan.FromMilliseconds(50);
            _resizeFocusRestoreTimer.IsRepeating = false;
            _resizeFocusRestoreTimer.Tick += OnResizeSettled;
        }

        _resizeFocusRestoreTimer.Stop();
        _resizeFocusRestoreTimer.Start();
    }

    private void OnResizeSettled(object? sender, EventArgs e)
    {
        // _focusedField is never cleared on blur, so this restores the last entry that had focus,
        // even if focus has since moved off every entry.
        var fieldToRestore = _focusedField;
        // Skips restoring when no entry has been focused yet or the stored one is disabled.
        if (fieldToRestore is not { IsEnabled: true })
            return;

        MainThread.BeginInvokeOnMainThread(() => { fieldToRestore.Focus(); });
    }

    #endregion

    #region Keyboard tracking (mobile)

    /// <summary>
    /// A height above zero means the keyboard is shown. Bottom padding equal to its height lets the
    /// form scroll above it (300 dp gives a 300 dp bottom padding), and the form is pinned to the
    /// top instead of centered; a zero height restores both.
    /// </summary>
    private void OnKeyboardHeightChanged(double heightDp)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            var keyboardVisible = heightDp > 0;

            FormContent.VerticalOptions = keyboardVisible ? LayoutOptions.Start : LayoutOptions.Center;

            RootScrollView.Padding = new Thickness(0, 0, 0, keyboardVisible ? heightDp : 0);

            // Scrolls only while the keyboard is up and an entry has been focused at least once.
            if (keyboardVisible && _focusedField is not null)
            {
                await RootScrollView.ScrollToAsync(_focusedField, ScrollToPosition.MakeVisible, animated: true);
            }
        });
    }

    #endregion

    #region Current-password handlers

    private void OnCurrentPasswordFocused(object? sender, FocusEventArgs e)
    {
        _focusedField = CurrentPasswordEntry;
        SetCurrentPasswordState(true);
    }

    private void OnCurrentPasswordUnfocused(object? sender, FocusEventArgs e)
    {
        // Current password is never validated, so no red frame on blur.
        SetCurrentPasswordState(false);
    }

    private void OnCurrentPasswordTextChanged(object? sender, TextChangedEventArgs e)
    {
        // Passing the live focus state matters only once the field is emptied: it then goes back
        // to the focus color instead of the plain border.
        SetCurrentPasswordState(CurrentPasswordEntry.IsFocused);
    }

    /// <summary>
    /// Current password can never be invalid, so its only states are empty (border or focus
    /// color) and non-empty (success color). Used by focus/unfocus/text-changed.
    /// </summary>
    private void SetCurrentPasswordState(bool isFocused)
    {
        // Using isTouched as isValid makes any non-empty text show success and empty text show the
        // neutral or focus color, so the danger color never appears here.
        var isTouched = !string.IsNullOrEmpty(CurrentPasswordEntry.Text);
        var frameColor = UpdateEntryState(CurrentPasswordEntry, CurrentPasswordBorder,
            isValid: isTouched,
            isTouched,
            isFocused);

        CurrentToggleIcon.TextColor = frameColor;
    }

    /// <summary>
    /// Enter moves focus to the new password; from the confirmation field Enter submits instead.
    /// </summary>
    private void OnCurrentPasswordEntry_Completed(object? sender, EventArgs e)
    {
        PasswordEntry.Focus();
    }

    private void ToggleCurrentPasswordVisibility_Tapped(object? sender, EventArgs e)
    {
        CurrentPasswordEntry.IsPassword = !CurrentPasswordEntry.IsPassword;
        CurrentToggleIcon.Text = CurrentPasswordEntry.IsPassword ? EyeSlashGlyph : EyeGlyph;
    }

    #endregion

    #region New-password handlers

    private void OnPasswordTextChanged(object? sender, TextChangedEventArgs e)
    {
        SetPasswordState();
        // The confirmation's match depends on the password too.
        SetConfirmationPasswordState();
        RecomputePrimaryButtonValidity();
    }

    private void OnPasswordFocused(object? sender, FocusEventArgs e)
    {
        _focusedField = PasswordEntry;
        // Focus and blur recolor only the border and text with the same flags and leave ToggleIcon
        // unchanged; only SetPasswordState recolors the glyph.
        UpdateEntryState(PasswordEntry, PasswordBorder,
            isValid: _viewModel.IsPasswordLocalValid,
            isTouched: !string.IsNullOrEmpty(PasswordEntry.Text),
            isFocused: true);
    }

    private void OnPasswordUnfocused(object? sender, FocusEventArgs e)
    {
        UpdateEntryState(PasswordEntry, PasswordBorder,
            isValid: _viewModel.IsPasswordLocalValid,
            isTouched: !string.IsNullOrEmpty(PasswordEntry.Text),
            isFocused: false);
    }

    private void SetPasswordState()
    {
        var isTouched = !string.IsNullOrEmpty(PasswordEntry.Text);
        // Reads focus from the entry itself, so a text change recolors correctly whether or not
        // the field has focus.
        var iconColor = UpdateEntryState(PasswordEntry, PasswordBorder,
            isValid: _viewModel.IsPasswordLocalValid,
            isTouched,
            isFocused: PasswordEntry.IsFocused);

        ToggleIcon.TextColor = iconColor;
    }

    private void TogglePasswordVisibility_Tapped(object? sender, EventArgs e)
    {
        PasswordEntry.IsPassword = !PasswordEntry.IsPassword;
        ToggleIcon.Text = PasswordEntry.IsPassword ? EyeSlashGlyph : EyeGlyph;
    }

    #endregion

    #region Confirmation-password handlers

    private void OnConfirmationPasswordTextChanged(object? sender, TextChangedEventArgs e)
    {
        SetConfirmationPasswordState();
        RecomputePrimaryButtonValidity();
    }

    private void OnConfirmationPasswordFocused(object? sender, FocusEventArgs e)
    {
        _focusedField = ConfirmationPasswordEntry;
        // The cross-field overload, so a confirmation that passes its own rule but differs from
        // the password shows the warning color.
        UpdateEntryState(ConfirmationPasswordEntry, ConfirmationPasswordBorder,
            isLocalValid: _viewModel.IsConfirmationPasswordLocalValid,
            isOtherwiseValid: _viewModel.IsPasswordMatching,
            isTouched: !string.IsNullOrEmpty(ConfirmationPasswordEntry.Text),
            isFocused: true);
    }

    private void OnConfirmationPasswordUnfocused(object? sender, FocusEventArgs e)
    {
        UpdateEntryState(ConfirmationPasswordEntry, ConfirmationPasswordBorder,
            isLocalValid: _viewModel.IsConfirmationPasswordLocalValid,
            isOtherwiseValid: _viewModel.IsPasswordMatching,
            isTouched: !string.IsNullOrEmpty(ConfirmationPasswordEntry.Text),
            isFocused: false);
    }

    private void SetConfirmationPasswordState()
    {
        var isTouched = !string.IsNullOrEmpty(ConfirmationPasswordEntry.Text);
        var iconColor = UpdateEntryState(ConfirmationPasswordEntry, ConfirmationPasswordBorder,
            isLocalValid: _viewModel.IsConfirmationPasswordLocalValid,
            isOtherwiseValid: _viewModel.IsPasswordMatching,
            isTouched,
            isFocused: ConfirmationPasswordEntry.IsFocused);

        ConfirmationToggleIcon.TextColor = iconColor;
    }

    private void ToggleConfirmationPasswordVisibility_Tapped(object? sender, EventArgs e)
    {
        ConfirmationPasswordEntry.IsPassword = !ConfirmationPasswordEntry.IsPassword;
        ConfirmationToggleIcon.Text = ConfirmationPasswordEntry.IsPassword ? EyeSlashGlyph : EyeGlyph;
    }

    private void OnConfirmationPasswordEntry_Completed(object? sender, EventArgs e)
    {
        // Enter in the last field submits only when the command allows it, which avoids running it
        // while the form is invalid or a request is running.
        if (_viewModel.PrimaryActionCommand.CanExecute(null))
        {
            _viewModel.PrimaryActionCommand.Execute(null);
        }
    }

    #endregion

    #region Primary button

    private void RecomputePrimaryButtonValidity()
    {
        UpdatePrimaryButtonColors(_viewModel.IsFormValid);
    }

    private void UpdatePrimaryButtonColors(bool isValid)
    {
        // Accent colors when the form is valid, disabled colors otherwise; SetBusyState overrides
        // these while busy.
        PrimaryButton.BackgroundColor = isValid
            ? Token("AccentLight", "AccentDark")
            : Token("ButtonDisabledLight", "ButtonDisabledDark");

        PrimaryButton.TextColor = isValid
            ? Token("OnAccentLight", "OnAccentDark")
            : Token("TextMutedLight", "TextMutedDark");
    }

    #endregion

    #region Busy state

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only IsBusy and IsFormValid are handled here; other property changes are ignored.
        if (e.PropertyName == nameof(ChangePasswordViewModel.IsBusy))
        {
            SetBusyState(_viewModel.IsBusy);
        }
        else if (e.PropertyName == nameof(ChangePasswordViewModel.IsFormValid))
        {
            RecomputePrimaryButtonValidity();
        }
    }

    private void SetBusyState(bool isBusy)
    {
        PrimaryBusyIndicator.IsVisible = isBusy;
        PrimaryBusyIndicator.IsRunning = isBusy;

        // While busy the entries are read-only, and the button and the abandon area are disabled,
        // so the form cannot be edited, resubmitted or left mid-request.
        CurrentPasswordEntry.IsReadOnly = isBusy;
        PasswordEntry.IsReadOnly = isBusy;
        ConfirmationPasswordEntry.IsReadOnly = isBusy;

        PrimaryButton.IsEnabled = !isBusy;
        AbandonTapArea.IsEnabled = !isBusy;

        if (isBusy)
        {
            // Force the disabled look while the request is in flight, regardless of
            // whether the model still considers the form valid.
            PrimaryButton.BackgroundColor = Token("ButtonDisabledLight", "ButtonDisabledDark");
            PrimaryButton.TextColor = Token("TextMutedLight", "TextMutedDark");
        }
        else
        {
            // When busy ends, the colors are recomputed from the current IsFormValid, not restored
            // to what they were before the request.
            RecomputePrimaryButtonValidity();
        }

        AbandonLabel.TextColor = isBusy
            ? Token("TextMutedLight", "TextMutedDark")
            : Token("TextSecondaryLight", "TextSecondaryDark");
    }

    #endregion

    #region Shared helpers

    /// <summary>
    /// Applies the entry's color state: untouched (focus-driven gray/accent), touched-and-valid
    /// (success), or touched-and-invalid (danger). Returns the resolved color so the caller can
    /// recolor the matching toggle glyph.
    /// </summary>
    private Color UpdateEntryState(BorderlessEntry entry, Border border, bool isValid, bool isTouched, bool isFocused)
    {
        // Passing isOtherwiseValid as true means fields without a cross-field rule can never reach
        // the warning color.
        return UpdateEntryState(entry, border, isValid, isOtherwiseValid: true, isTouched, isFocused);
    }

    /// <summary>
    /// Variant that lets the confirmation field turn warning-yellow when the local rule passes
    /// but the cross-field password-match check still fails.
    /// </summary>
    private Color UpdateEntryState(BorderlessEntry entry, Border border, bool isLocalValid, bool isOtherwiseValid, bool isTouched, bool isFocused)
    {
        // Checks run in priority order: untouched, then own rule failed (danger), then cross-field
        // check failed (warning), else success. Example: a confirmation that passes its own rule
        // but differs from the password gives warning, while an empty one stays neutral whatever
        // the flags.
        Color frameColor;
        if (!isTouched)
        {
            frameColor = isFocused
                ? Token("FocusLight", "FocusDark")
                : Token("BorderStrongLight", "BorderStrongDark");
        }
        else if (!isLocalValid)
        {
            frameColor = Token("DangerLight", "DangerDark");
        }
        else if (!isOtherwiseValid)
        {
            frameColor = Token("WarningLight", "WarningDark");
        }
        else
        {
            frameColor = Token("SuccessLight", "SuccessDark");
        }

        border.Stroke = frameColor;
        // Untouched fields keep the primary text color; once text is present the text takes the
        // frame color.
        entry.TextColor = isTouched ? frameColor : Token("TextPrimaryLight", "TextPrimaryDark");
        return frameColor;
    }

    private static Color Token(string lightKey, string darkKey)
    {
        // The theme is read on every call, so a color set earlier stays as it was until the method
        // that set it runs again.
        var isDark = Application.Current?.RequestedTheme == AppTheme.Dark;
        // Expects Application.Current to exist and both keys to be present in the application
        // resources and hold a Color.
        return (Color)Application.Current!.Resources[isDark ? darkKey : lightKey];
    }

    #endregion
}

using System;
using System.ComponentModel;
using LannoTro.Controls;
using LannoTro.Services;
using LannoTro.ViewModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace LannoTro.Views;

/// <summary>
/// Registration: username, password with confirmation, and a mobile number with a
/// country prefix.
/// 
/// The layout has a Username entry, a Password entry with a Font Awesome eye toggle,
/// a Confirmation entry with the same toggle, the mobile entry, the primary action
/// button, and a small abandon tap target at the bottom. Entry visuals (border
/// colour, typed-text colour, eye-icon glyph+colour) are driven directly in code
/// against theme tokens.
/// </summary>
public partial class RegistrationView : AppContentPage
{
    private readonly RegistrationViewModel _viewModel;

    // Per-field local-validity caches used to repaint the button after a busy state.
    private bool _isUsernameValid;
    /// <summary>
    /// These caches change only on text changes. SetBusyState combines them with the live server
    /// verdicts when busy ends.
    /// </summary>
    private bool _isPasswordValid;
    private bool _isConfirmationValid;
    private bool _isMobileValid;

    // Focused-field tracking — drives the keyboard-resize scroll and the resize-
    // settle focus restore.
    private Microsoft.Maui.Controls.View? _focusedField;
    private Microsoft.Maui.Dispatching.IDispatcherTimer? _resizeFocusRestoreTimer;

    public RegistrationView(RegistrationViewModel viewModel)
        : base(false, null)
    {
        InitializeComponent();

        _viewModel = viewModel;
        BindingContext = viewModel;

        // Seed initial visuals so the Entries don't render in platform defaults
        // before the first tap. An untouched field renders with the neutral
        // focus-or-default stroke and shows no validation error yet.
        UpdateEntryState(UsernameEntry, UsernameBorder, isValid: false, isTouched: false, isFocused: false);
        UpdateEntryState(PasswordEntry, PasswordBorder, isValid: false, isTouched: false, isFocused: false);
        UpdateEntryState(
            ConfirmationPasswordEntry, ConfirmationPasswordBorder,
            isValid: false, isTouched: false, isFocused: false);
        UpdateEntryState(MobileEntry, MobileBorder, isValid: false, isTouched: false, isFocused: false);
        UpdateRegistrationButtonColors(false);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        KeyboardVisibilityTracker.HeightChanged += OnKeyboardHeightChanged;

        _viewModel.PropertyChanged += OnViewModelPropertyChanged;
        // A pending skip request keeps the values already staged in the view model;
        // otherwise the form starts fresh.
        if (!_viewModel.ConsumeSkipNextReset())
        {
            // ConsumeSkipNextReset is called on every appearance, so a skip request applies to one
            // appearance only.
            _viewModel.ResetForm();
        }
        // Passwords always reappear masked, even when staged values are kept.
        ResetPasswordVisibility();

        // Desktop-only SizeChanged subscription — desktop windows resize only when the
        // user resizes the native window.
        if (DeviceInfo.Current.Idiom == DeviceIdiom.Desktop)
        {
            // Added on each appearance and removed in OnDisappearing, so repeated appearances do
            // not stack handlers.
            SizeChanged += OnPageSizeChanged;
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        KeyboardVisibilityTracker.HeightChanged -= OnKeyboardHeightChanged;
        _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
        // Removing a handler that was never added (non-desktop) has no effect.
        SizeChanged -= OnPageSizeChanged;
        _resizeFocusRestoreTimer?.Stop();
    }

    private void OnPageSizeChanged(object? sender, EventArgs e)
    {
        if (DeviceInfo.Current.Idiom != DeviceIdiom.Desktop)
        {
            return;
        }

        // A resize may drop focus off the focused entry; restore it once it settles.
        if (_resizeFocusRestoreTimer is null)
        {
            _resizeFocusRestoreTimer = Application.Current?.Dispatcher.CreateTimer();
            if (_resizeFocusRestoreTimer is null)
            {
                return;
            }

            _resizeFocusRestoreTimer.Interval = TimeSpan.FromMilliseconds(50);
            _resizeFocusRestoreTimer.IsRepeating = false;
            _resizeFocusRestoreTimer.Tick += OnResizeSettled;
        }

        _resizeFocusRestoreTimer.Stop();
        _resizeFocusRestoreTimer.Start();
    }

    private void OnResizeSettled(object? sender, EventArgs e)
    {
        // _focusedField is never cleared on unfocus, so it holds the last entry that gained focus.
        // The local copy fixes which entry the dispatched lambda uses.
        var fieldToRestore = _focusedField;
        // Entries are disabled while busy, so no refocus happens during a submission.
        if (fieldToRestore is null || !fieldToRestore.IsEnabled)
        {
            return;
        }

        MainThread.BeginInvokeOnMainThread(() => fieldToRestore.Focus());
    }

    private void OnKeyboardHeightChanged(double heightDp)
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            var keyboardUp = heightDp > 0;

            // Keyboard up: anchor the form at the top. Keyboard down: re-center.
            FormContent.VerticalOptions = keyboardUp
                ? LayoutOptions.Start
                : LayoutOptions.Center;

            RootScrollView.Padding = new Thickness(0, 0, 0, keyboardUp ? heightDp : 0);

            if (keyboardUp && _focusedField is not null)
            {
                // MakeVisible scrolls only as far as needed to show the focused entry above the
                // keyboard.
                await RootScrollView.ScrollToAsync(_focusedField, ScrollToPosition.MakeVisible, animated: true);
            }
        });
    }

    private void ResetPasswordVisibility()
    {
        PasswordEntry.IsPassword = true;
        // Same masked glyph as the toggle handlers, keeping icon and IsPassword in step.
        ToggleIcon.Text = "\uf070";

        ConfirmationPasswordEntry.IsPassword = true;
        ConfirmationToggleIcon.Text = "\uf070";
    }

    // ── Username ──────────────────────────────────────────────────────────
    private void OnUsernameTextChanged(object? sender, TextChangedEventArgs e)
    {
        UpdateEntryState(
            UsernameEntry, UsernameBorder,
            _viewModel.IsUsernameLocalValid,
            _viewModel.IsUsernameValidInDb,
            !string.IsNullOrEmpty(e.NewTextValue),
            isFocused: UsernameEntry.IsFocused);
        // Only local validity is cached; the server verdict is read live elsewhere.
        _isUsernameValid = _viewModel.IsUsernameLocalValid;
        RecomputeFormValidity();
    }

    private void OnUsernameFocused(object? sender, FocusEventArgs e)
    {
        _focusedField = UsernameEntry;
        UpdateEntryState(
            UsernameEntry, UsernameBorder,
            _viewModel.IsUsernameLocalValid,
            _viewModel.IsUsernameValidInDb,
            !string.IsNullOrEmpty(UsernameEntry.Text), isFocused: true);
    }

    private void OnUsernameUnfocused(object? sender, FocusEventArgs e)
    {
        UpdateEntryState(
            UsernameEntry, UsernameBorder,
            _viewModel.IsUsernameLocalValid,
            _viewModel.IsUsernameValidInDb,
            !string.IsNullOrEmpty(UsernameEntry.Text), isFocused: false);
    }

    // ── Password ──────────────────────────────────────────────────────────
    private void OnPasswordTextChanged(object? sender, TextChangedEventArgs e)
    {
        SetPasswordState();
        _isPasswordValid = _viewModel.IsPasswordLocalValid;
        // The confirmation's match depends on the password too.
        SetConfirmationPasswordState();
        // The confirmation counts as valid only when it passes local checks and matches the
        // password.
        _isConfirmationValid = _viewModel.IsConfirmationPasswordLocalValid
            && _viewModel.IsPasswordMatching;
        RecomputeFormValidity();
    }

    private void OnPasswordFocused(object? sender, FocusEventArgs e)
    {
        _focusedField = PasswordEntry;
        // The five-argument overload has no second check, so a touched, locally valid password
        // paints as success.
        UpdateEntryState(
            PasswordEntry, PasswordBorder,
            _viewModel.IsPasswordLocalValid,
            !string.IsNullOrEmpty(PasswordEntry.Text), isFocused: true);
    }

    private void OnPasswordUnfocused(object? sender, FocusEventArgs e)
    {
        UpdateEntryState(
            PasswordEntry, PasswordBorder,
            _viewModel.IsPasswordLocalValid,
            !string.IsNullOrEmpty(PasswordEntry.Text), isFocused: false);
    }

    private void SetPasswordState()
    {
        var isTouched = !string.IsNullOrEmpty(PasswordEntry.Text);
        var stateColor = UpdateEntryState(
            PasswordEntry,
            PasswordBorder,
            _viewModel.IsPasswordLocalValid,
            isTouched,
            isFocused: PasswordEntry.IsFocused);

        // The eye icon takes the border colour only on text change; focus changes repaint the
        // border and text but not the icon.
        ToggleIcon.TextColor = stateColor;
    }

    private void TogglePasswordVisibility_Tapped(object? sender, EventArgs e)
    {
        PasswordEntry.IsPassword = !PasswordEntry.IsPassword;
        ToggleIcon.Text = PasswordEntry.IsPassword ? "\uf070" : "\uf06e"; // eye-slash vs eye
    }

    // ── Confirmation password ────────────────────────────────────────────
    private void OnConfirmationPasswordTextChanged(object? sender, TextChangedEventArgs e)
    {
        SetConfirmationPasswordState();
        _isConfirmationValid = _viewModel.IsConfirmationPasswordLocalValid
            && _viewModel.IsPasswordMatching;
        RecomputeFormValidity();
    }

    private void OnConfirmationPasswordFocused(object? sender, FocusEventArgs e)
    {
        _focusedField = ConfirmationPasswordEntry;
        UpdateEntryState(
            ConfirmationPasswordEntry, ConfirmationPasswordBorder,
            _viewModel.IsConfirmationPasswordLocalValid,
            _viewModel.IsPasswordMatching,
            !string.IsNullOrEmpty(ConfirmationPasswordEntry.Text), isFocused: true);
    }

    private void OnConfirmationPasswordUnfocused(object? sender, FocusEventArgs e)
    {
        UpdateEntryState(
            ConfirmationPasswordEntry, ConfirmationPasswordBorder,
            _viewModel.IsConfirmationPasswordLocalValid,
            _viewModel.IsPasswordMatching,
            !string.IsNullOrEmpty(ConfirmationPasswordEntry.Text), isFocused: false);
    }

    private void SetConfirmationPasswordState()
    {
        var isTouched = !string.IsNullOrEmpty(ConfirmationPasswordEntry.Text);
        var stateColor = UpdateEntryState(
            ConfirmationPasswordEntry,
            ConfirmationPasswordBorder,
            _viewModel.IsConfirmationPasswordLocalValid,
            _viewModel.IsPasswordMatching,
            isTouched,
            isFocused: ConfirmationPasswordEntry.IsFocused);

        ConfirmationToggleIcon.TextColor = stateColor;
    }

    private void ToggleConfirmationPasswordVisibility_Tapped(object? sender, EventArgs e)
    {
        ConfirmationPasswordEntry.IsPassword = !ConfirmationPasswordEntry.IsPassword;
        ConfirmationToggleIcon.Text = ConfirmationPasswordEntry.IsPassword ? "\uf070" : "\uf06e";
    }

    // ── Mobile (phone) ───────────────────────────────────────────────────
    private void OnMobileTextChanged(object? sender, TextChangedEventArgs e)
    {
        UpdateEntryState(
            MobileEntry, MobileBorder,
            _viewModel.IsMobileLocalValid,
            _viewModel.IsMobileNumberValidInDb,
            !string.IsNullOrEmpty(e.NewTextValue),
            isFocused: MobileEntry.IsFocused);
        _isMobileValid = _viewModel.IsMobileLocalValid;
        RecomputeFormValidity();
    }

    private void OnMobileFocused(object? sender, FocusEventArgs e)
    {
        _focusedField = MobileEntry;
        UpdateEntryState(
            MobileEntry, MobileBorder,
            _viewModel.IsMobileLocalValid,
            _viewModel.IsMobileNumberValidInDb,
            !string.IsNullOrEmpty(MobileEntry.Text), isFocused: true);
    }

    private void OnMobileUnfocused(object? sender, FocusEventArgs e)
    {
        UpdateEntryState(
            MobileEntry, MobileBorder,
            _viewModel.IsMobileLocalValid,
            _viewModel.IsMobileNumberValidInDb,
            !string.IsNullOrEmpty(MobileEntry.Text), isFocused: false);
    }

    private void OnMobileEntry_Completed(object? sender, EventArgs e)
    {
        // MobileEntry is the last Entry on the registration form, so the Return key
        // submits the form just like the button.
        if (_viewModel.RegistrationCommand.CanExecute(null))
            _viewModel.RegistrationCommand.Execute(null);
    }

    // ── Form-level ────────────────────────────────────────────────────────

    private void RecomputeFormValidity()
    {
        // Uses the view model's IsFormValid, whereas SetBusyState's exit path uses the local
        // caches and server verdicts.
        UpdateRegistrationButtonColors(_viewModel.IsFormValid);
    }

    private void UpdateRegistrationButtonColors(bool isValid)
    {
        RegistrationButton.BackgroundColor = isValid
            ? Token("AccentLight", "AccentDark")
            : Token("ButtonDisabledLight", "ButtonDisabledDark");
        RegistrationButton.TextColor = isValid
            ? Token("OnAccentLight", "OnAccentDark")
            : Token("TextMutedLight", "TextMutedDark");
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(RegistrationViewModel.IsBusy))
        {
            SetBusyState(_viewModel.IsBusy);
        }
        else if (e.PropertyName == nameof(RegistrationViewModel.IsUsernameValidInDb))
        {
            // Re-paint the username state for the just-arrived async verdict, using
            // the entry's current text and focus.
            UpdateEntryState(
                UsernameEntry, UsernameBorder,
                _viewModel.IsUsernameLocalValid,
                _viewModel.IsUsernameValidInDb,
                !string.IsNullOrEmpty(UsernameEntry.Text),
                isFocused: UsernameEntry.IsFocused);
            RecomputeFormValidity();
        }
        else if (e.PropertyName == nameof(RegistrationViewModel.IsMobileNumberValidInDb))
        {
            // Same re-paint for the mobile number's async verdict.
            UpdateEntryState(
                MobileEntry, MobileBorder,
                _viewModel.IsMobileLocalValid,
                _viewModel.IsMobileNumberValidInDb,
                !string.IsNullOrEmpty(MobileEntry.Text),
                isFocused: MobileEntry.IsFocused);
            RecomputeFormValidity();
        }
    }

    private void SetBusyState(bool isBusy)
    {
        RegistrationBusyIndicator.IsVisible = isBusy;
        RegistrationBusyIndicator.IsRunning = isBusy;
        // IsEnabled is toggled only by busy state. The colour helpers signal validity without
        // disabling the button.
        RegistrationButton.IsEnabled = !isBusy;

        // While busy the button shows the disabled colours; once busy ends the
        // colours are recomputed from the cached field validity and the server's verdicts.
        if (isBusy)
        {
            RegistrationButton.BackgroundColor = Token("ButtonDisabledLight", "ButtonDisabledDark");
            RegistrationButton.TextColor = Token("TextMutedLight", "TextMutedDark");
        }
        else
        {
            // Example: all four caches true but IsMobileNumberValidInDb false gives the disabled
            // colours.
            UpdateRegistrationButtonColors(_isUsernameValid && _isPasswordValid && _isConfirmationValid && _isMobileValid
                && _viewModel.IsUsernameValidInDb && _viewModel.IsMobileNumberValidInDb);
        }

        // Disabled entries also make OnResizeSettled skip its refocus.
        UsernameEntry.IsEnabled = !isBusy;
        PasswordEntry.IsEnabled = !isBusy;
        ConfirmationPasswordEntry.IsEnabled = !isBusy;
        MobileEntry.IsEnabled = !isBusy;

        // The abandon link is greyed out by colour in step with IsEnabled.
        AbandonTapArea.IsEnabled = !isBusy;
        AbandonLabel.TextColor = isBusy
            ? Token("TextMutedLight", "TextMutedDark")
            : Token("TextSecondaryLight", "TextSecondaryDark");
    }

    /// <summary>
    /// isOtherwiseValid is fixed to true here, so a touched field is either danger or success,
    /// never warning.
    /// </summary>
    private Color UpdateEntryState(
        BorderlessEntry entry,
        Border border,
        bool isValid,
        bool isTouched,
        bool isFocused)
        => UpdateEntryState(entry, border, isValid, isOtherwiseValid: true, isTouched, isFocused);

    // `isLocalValid` drives the error vs the rest split; `isOtherwiseValid`
    // carries the server's verdict or the password match.
    //
    // Neutral branch (isTouched == false): the border shows FocusLight while
    // focused or BorderStrongLight otherwise, and the entry text stays
    // TextPrimary.
    private Color UpdateEntryState(
        BorderlessEntry entry,
        Border border,
        bool isLocalValid,
        bool isOtherwiseValid,
        bool isTouched,
        bool isFocused)
    {
        Color stateColor;
        // Example: touched, locally valid, server verdict false gives the warning colour;
        // untouched and unfocused gives BorderStrong.
        if (!isTouched)
        {
            // Initial appearance — neutral focus-or-default; nothing arrives
            // pre-painted as an error or warning before the user acts.
            stateColor = isFocused
                ? Token("FocusLight", "FocusDark")
                : Token("BorderStrongLight", "BorderStrongDark");
        }
        else
        {
            // Three states: error (Danger) for local validation failure, warning
            // (Warning) for the other check failing, success (Success) when both pass.
            stateColor = !isLocalValid
                ? Token("DangerLight", "DangerDark")
                : !isOtherwiseValid
                    ? Token("WarningLight", "WarningDark")
                    : Token("SuccessLight", "SuccessDark");
        }

        border.Stroke = stateColor;
        // Entry typed-text colour mirrors the signal only when the user has
        // started typing.
        entry.TextColor = isTouched ? stateColor : Token("TextPrimaryLight", "TextPrimaryDark");
        // Return the resolved color so the caller can mirror the signal onto a
        // sibling element (password/confirm eye-toggle icon, etc.).
        return stateColor;
    }

    // Resolves a theme colour registered in the application resources.
    private static Color Token(string lightKey, string darkKey)
    {
        var isDark = Application.Current?.RequestedTheme == AppTheme.Dark;
        // Resolved at call time; a later theme switch needs a repaint. A missing key throws.
        return (Color)Application.Current!.Resources[isDark ? darkKey : lightKey];
    }
}

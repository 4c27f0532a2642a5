/*
 * Code-behind for a page where the user must set a new password, keeping the field borders, text
 * colours and the submit button styled from validity flags read off the view model. Text and focus
 * events on the two entries restyle them through one shared colour rule, and a change to the first
 * password also restyles the confirmation because matching depends on both values. Subscriptions
 * to keyboard height and view-model changes are added on each appearance and removed on each
 * disappearance, so they stay balanced across repeated navigation. While the view model reports
 * busy, the inputs are disabled and the button is greyed out.
 */
using System.ComponentModel;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using LannoTro.Controls;
using LannoTro.Services;
using LannoTro.ViewModels;

namespace LannoTro.Views;

public partial class ForcedResetPasswordView : AppContentPage
{
    /// <summary>
    /// Also the binding context; every validity flag used for styling is read from it.
    /// </summary>
    private readonly ForcedResetPasswordViewModel _viewModel;

    /// <summary>
    /// Cached validity flags, updated on text changes; only SetBusyState reads them, to restore the
    /// button colours once busy ends.
    /// </summary>
    private bool _isPasswordValid;
    private bool _isConfirmationValid;
    /// <summary>
    /// Last entry to gain focus; it is set on focus and never cleared on unfocus, so the keyboard
    /// handler scrolls to whichever entry was focused most recently.
    /// </summary>
    private View? _focusedField;

    public ForcedResetPasswordView(ForcedResetPasswordViewModel viewModel) : base(false)
    {
        InitializeComponent();

        _viewModel = viewModel;
        BindingContext = viewModel;

        // Both entries start untouched and unfocused, so the borders show the neutral
        // strong-border colour and the text the primary colour.
        UpdateEntryState(PasswordEntry, PasswordBorder, isValid: false, isTouched: false, isFocused: false);
        UpdateEntryState(ConfirmationPasswordEntry, ConfirmationPasswordBorder, isValid: false, isTouched: false, isFocused: false);
        UpdateResetPasswordButtonColors(isValid: false);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Subscribed here and removed in OnDisappearing, so a hidden page does not react to the
        // keyboard or the view model, and returning to it does not add the same handler twice.
        KeyboardVisibilityTracker.HeightChanged += OnKeyboardHeightChanged;
        _viewModel.PropertyChanged += OnViewModelPropertyChanged;

        // Called after the subscriptions, so a busy change raised during preparation reaches
        // SetBusyState.
        _viewModel.PrepareOnAppearing();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        KeyboardVisibilityTracker.HeightChanged -= OnKeyboardHeightChanged;
        _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
    }

    private void OnKeyboardHeightChanged(double heightDp)
    {
        // Marshals to the main thread because the handler changes layout and runs an awaited
        // scroll.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            // For example, a height of 300 anchors the form to the top with 300 units of bottom
            // padding, and a height of 0 re-centres it with no padding.
            var keyboardOpen = heightDp > 0;

            // While the keyboard is open, anchor the form to the top and pad
            // the scroll view by the keyboard height.
            FormContent.VerticalOptions = keyboardOpen ? LayoutOptions.Start : LayoutOptions.Center;
            RootScrollView.Padding = new Thickness(0, 0, 0, keyboardOpen ? heightDp : 0);

            // When the keyboard opens, scroll the focused field into view.
            if (keyboardOpen && _focusedField is not null)
            {
                await RootScrollView.ScrollToAsync(
                    _focusedField,
                    ScrollToPosition.MakeVisible,
                    animated: true);
            }
        });
    }

    private void OnPasswordTextChanged(object? sender, TextChangedEventArgs e)
    {
        // Restyles the password entry first, then refreshes its cached flag from the view model.
        SetPasswordState();
        _isPasswordValid = _viewModel.IsPasswordLocalValid;
        // The confirmation's match depends on the password too.
        SetConfirmationPasswordState();
        // The confirmation counts as valid only if it is locally valid and also matches the
        // password.
        _isConfirmationValid = _viewModel.IsConfirmationPasswordLocalValid && _viewModel.IsPasswordMatching;
        RecomputeResetFormValidity();
    }

    private void OnPasswordFocused(object? sender, FocusEventArgs e)
    {
        // Remembered so that a keyboard opening afterwards scrolls this entry into view.
        _focusedField = PasswordEntry;
        UpdateEntryState(
            PasswordEntry,
            PasswordBorder,
            _viewModel.IsPasswordLocalValid,
            !string.IsNullOrEmpty(PasswordEntry.Text),
            isFocused: true);
    }

    private void OnPasswordUnfocused(object? sender, FocusEventArgs e)
    {
        UpdateEntryState(
            PasswordEntry,
            PasswordBorder,
            _viewModel.IsPasswordLocalValid,
            !string.IsNullOrEmpty(PasswordEntry.Text),
            isFocused: false);
    }

    private void SetPasswordState()
    {
        // An empty or null text counts as untouched, so clearing the field returns it to neutral
        // styling instead of an error colour.
        var isTouched = !string.IsNullOrEmpty(PasswordEntry.Text);
        var color = UpdateEntryState(
            PasswordEntry,
            PasswordBorder,
            _viewModel.IsPasswordLocalValid,
            isTouched,
            PasswordEntry.IsFocused);
        // The visibility icon takes the same colour as the border.
        ToggleIcon.TextColor = color;
    }

    private void TogglePasswordVisibility_Tapped(object? sender, EventArgs e)
    {
        // Flips masking on each tap and shows the glyph for the new state.
        PasswordEntry.IsPassword = !PasswordEntry.IsPassword;
        ToggleIcon.Text = PasswordEntry.IsPassword
            ? "\uF070"
            : "\uF06E";
    }

    private void OnConfirmationPasswordTextChanged(object? sender, TextChangedEventArgs e)
    {
        // Only the confirmation is restyled here, because typing in it cannot change the
        // password's own validity.
        SetConfirmationPasswordState();
        _isConfirmationValid = _viewModel.IsConfirmationPasswordLocalValid && _viewModel.IsPasswordMatching;
        RecomputeResetFormValidity();
    }

    private void OnConfirmationPasswordFocused(object? sender, FocusEventArgs e)
    {
        _focusedField = ConfirmationPasswordEntry;
        UpdateEntryState(
            ConfirmationPasswordEntry,
            ConfirmationPasswordBorder,
            _viewModel.IsConfirmationPasswordLocalValid,
            _viewModel.IsPasswordMatching,
            !string.IsNullOrEmpty(ConfirmationPasswordEntry.Text),
            isFocused: true);
    }

    private void OnConfirmationPasswordUnfocused(object? sender, FocusEventArgs e)
    {
        UpdateEntryState(
            ConfirmationPasswordEntry,
            ConfirmationPasswordBorder,
            _viewModel.IsConfirmationPasswordLocalValid,
            _viewModel.IsPasswordMatching,
            !string.IsNullOrEmpty(ConfirmationPasswordEntry.Text),
            isFocused: false);
    }

    private void SetConfirmationPasswordState()
    {
        var isTouched = !string.IsNullOrEmpty(ConfirmationPasswordEntry.Text);
        var color = UpdateEntryState(
            ConfirmationPasswordEntry,
            ConfirmationPasswordBorder,
            _viewModel.IsConfirmationPasswordLocalValid,
            _viewModel.IsPasswordMatching,
            isTouched,
            ConfirmationPasswordEntry.IsFocused);
        ConfirmationToggleIcon.TextColor = color;
    }

    private void ToggleConfirmationPasswordVisibility_Tapped(object? sender, EventArgs e)
    {
        ConfirmationPasswordEntry.IsPassword = !ConfirmationPasswordEntry.IsPassword;
        ConfirmationToggleIcon.Text = ConfirmationPasswordEntry.IsPassword
            ? "\uF070"
            : "\uF06E";
    }

    private void OnConfirmationPasswordEntry_Completed(object? sender, EventArgs e)
    {
        // Pressing return in the confirmation field submits only when the command allows it, the
        // same as the button.
        if (_viewModel.ResetPasswordCommand.CanExecute(null))
            _viewModel.ResetPasswordCommand.Execute(null);
    }

    private void RecomputeResetFormValidity()
    {
        // The button colours follow the view model's overall form validity rather than the cached
        // field flags.
        UpdateResetPasswordButtonColors(_viewModel.IsFormValid);
    }

    private void UpdateResetPasswordButtonColors(bool isValid)
    {
        // Valid uses the accent colours and invalid the muted surface colours; enabling is handled
        // separately in SetBusyState.
        ResetPasswordButton.BackgroundColor = isValid
            ? Token("AccentLight", "AccentDark")
            : Token("Surface2Light", "Surface2Dark");
        ResetPasswordButton.TextColor = isValid
            ? Token("OnAccentLight", "OnAccentDark")
            : Token("TextMutedLight", "TextMutedDark");
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only IsBusy changes matter; any other property is ignored.
        if (e.PropertyName != nameof(ForcedResetPasswordViewModel.IsBusy))
            return;

        SetBusyState(_viewModel.IsBusy);
    }

    private void SetBusyState(bool isBusy)
    {
        ResetPasswordBusyIndicator.IsVisible = isBusy;
        ResetPasswordBusyIndicator.IsRunning = isBusy;

        // Disables both entries and the abandon area as well, so nothing can be edited or left
        // while the request runs.
        ResetPasswordButton.IsEnabled = !isBusy;
        PasswordEntry.IsEnabled = !isBusy;
        ConfirmationPasswordEntry.IsEnabled = !isBusy;
        AbandonTapArea.IsEnabled = !isBusy;

        // While busy, the button is always muted whatever the field validity.
        if (isBusy)
        {
            ResetPasswordButton.BackgroundColor = Token("Surface2Light", "Surface2Dark");
            ResetPasswordButton.TextColor = Token("TextMutedLight", "TextMutedDark");
        }
        else
        {
            // After busy ends, both cached flags must be true to restore the accent colours.
            UpdateResetPasswordButtonColors(_isPasswordValid && _isConfirmationValid);
        }

        AbandonLabel.TextColor = isBusy
            ? Token("TextMutedLight", "TextMutedDark")
            : Token("TextSecondaryLight", "TextSecondaryDark");
    }

    /// <summary>
    /// Convenience overload for an entry with no cross-field dependency:
    /// the entry is treated as otherwise valid.
    /// </summary>
    private Color UpdateEntryState(BorderlessEntry entry, Border border, bool isValid, bool isTouched, bool isFocused)
        => UpdateEntryState(entry, border, isValid, true, isTouched, isFocused);

    /// <summary>
    /// Drives error / focus / valid styling on the supplied entry + border
    /// pair. <paramref name="isOtherwiseValid"/> lets the confirmation entry
    /// show a warning colour when the two password values do not match.
    /// </summary>
    private Color UpdateEntryState(BorderlessEntry entry, Border border, bool isLocalValid, bool isOtherwiseValid, bool isTouched, bool isFocused)
    {
        Color borderColor;

        // Priority is untouched, then local error, then cross-field warning, then success; for
        // example, a touched, locally valid confirmation that does not match the password gets the
        // warning colour.
        if (!isTouched)
            borderColor = isFocused ? Token("FocusLight", "FocusDark") : Token("BorderStrongLight", "BorderStrongDark");
        else if (!isLocalValid)
            borderColor = Token("DangerLight", "DangerDark");
        else if (!isOtherwiseValid)
            borderColor = Token("WarningLight", "WarningDark");
        else
            borderColor = Token("SuccessLight", "SuccessDark");

        border.Stroke = borderColor;
        // Touched text takes the border colour, so errors tint the typed characters too; untouched
        // text stays the primary text colour.
        entry.TextColor = isTouched ? borderColor : Token("TextPrimaryLight", "TextPrimaryDark");
        return borderColor;
    }

    /// <summary>
    /// Looks up a colour resource for the current theme; the value stored under the key must be a
    /// Color or the cast throws.
    /// </summary>
    private static Color Token(string lightKey, string darkKey)
    {
        // Only an explicit Dark theme picks the dark key; Light, Unspecified, or no current
        // application fall back to the light key.
        var isDark = Application.Current?.RequestedTheme == AppTheme.Dark;
        return (Color)Application.Current!.Resources[isDark ? darkKey : lightKey];
    }
}

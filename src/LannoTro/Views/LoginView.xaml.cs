using System;
using System.ComponentModel;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using LannoTro.Controls;
using LannoTro.ViewModels;
using LannoTro.Services;

namespace LannoTro.Views
{
   public partial class LoginView : Controls.AppContentPage
   {
      private readonly LoginViewModel _viewModel;

      // Local form-validity tracking
      private bool _isUsernameValid;
      private bool _isPasswordValid;
      /// <summary>
      /// These three flags feed IsFormComplete, and each is set only by its own text handler.
      /// </summary>
      private bool _isPukValid;

      // Tracks the operator's last focused field so it can be restored after a keyboard
      // or window resize moves layout around underneath them.
      private View _focusedField;

      // Debounce timer for the restore: a desktop window resize fires continuous
      // SizeChanged events during the whole drag, so restoring focus on every event
      // steals focus from the resize handle and kills the resize. Only restore once
      // the surface has gone quiet for a beat.
      private IDispatcherTimer _resizeFocusRestoreTimer;

      public LoginView(LoginViewModel viewModel) : base()
      {
         InitializeComponent();

         _viewModel = viewModel;
         BindingContext = viewModel;

         // Only the password and PUK entries are styled here. The username border is styled on its
         // first focus or text change.
         UpdateEntryState(PasswordEntry, PasswordBorder, false, false, false);
         UpdateEntryState(PukEntry, PukBorder, false, false, false);
         UpdateLoginButtonColors(false); // initial state locked down (no default fills)

         // Subscribed once for the page's lifetime, unlike the keyboard handler, which follows
         // appear and disappear.
         _viewModel.PropertyChanged += OnViewModelPropertyChanged;
      }

      // Reset entirely on entry so the operator never deals with stale errors or
      // half-filled fields on a re-visit. On desktop, also focuses the username entry.
      protected override void OnAppearing()
      {
         base.OnAppearing();
         // The reset runs before the desktop focus, so focus lands on an empty form.
         _viewModel.ResetForm();

         KeyboardVisibilityTracker.HeightChanged += OnKeyboardHeightChanged;

         if (DeviceInfo.Current.Idiom != DeviceIdiom.Desktop)
            return;

         // Desktop only. Auto-focusing post-render: if the handler is already up,
         // focus now, otherwise wait for HandlerChanged before calling Focus().
         SizeChanged += OnPageSizeChanged;

         if (UsernameEntry.Handler is not null)
            UsernameEntry.Focus();
         else
            UsernameEntry.HandlerChanged += OnUsernameHandlerChanged;
      }

      protected override void OnDisappearing()
      {
         base.OnDisappearing();
         KeyboardVisibilityTracker.HeightChanged -= OnKeyboardHeightChanged;
         // Removing a handler that was never added, as on non-desktop devices, is a no-op.
         SizeChanged -= OnPageSizeChanged;
         // Stops a pending restore so focus is not pulled after the page is gone.
         _resizeFocusRestoreTimer?.Stop();
      }

      private void OnPageSizeChanged(object sender, EventArgs e)
      {
         // Desktop only. On mobile, every focus/keyboard layout shift fires this and
         // would just fight the keyboard — the keyboard path handles that case instead.
         if (DeviceInfo.Current.Idiom != DeviceIdiom.Desktop)
            return;

         // Don't restore on every event — a drag-resize fires these continuously.
         // Let the surface settle first.
         if (_resizeFocusRestoreTimer is null)
         {
            // Created lazily on the first size change and then reused. With no application
            // dispatcher, no restore happens.
            _resizeFocusRestoreTimer = Application.Current?.Dispatcher.CreateTimer();
            if (_resizeFocusRestoreTimer is null)
               return;

            _resizeFocusRestoreTimer.Interval = TimeSpan.FromMilliseconds(50);
            _resizeFocusRestoreTimer.IsRepeating = false;
            _resizeFocusRestoreTimer.Tick += OnResizeSettled;
         }

         // Stop then Start restarts the 50 ms window. With events every 16 ms during a drag, Tick
         // fires once, 50 ms after the last event.
         _resizeFocusRestoreTimer.Stop();
         _resizeFocusRestoreTimer.Start();
      }

      private void OnResizeSettled(object sender, EventArgs e)
      {
         // Restore once the layout shift settles. Only refocuses a still-enabled field.
         View fieldToRestore = _focusedField;
         // Entries disabled by SetBusyState are not refocused.
         if (fieldToRestore is null || !fieldToRestore.IsEnabled)
            return;

         // Focus is posted to the main thread instead of being called inside Tick.
         MainThread.BeginInvokeOnMainThread(() => fieldToRestore.Focus());
      }

      private void OnKeyboardHeightChanged(double heightDp)
      {
         MainThread.BeginInvokeOnMainThread(async () =>
         {
            bool keyboardOpen = heightDp > 0;

            // Keyboard closed: snap back to the pre-keyboard layout.
            FormContent.VerticalOptions = keyboardOpen
               ? LayoutOptions.Start
               : LayoutOptions.Center;

            RootScrollView.Padding = keyboardOpen
               ? new Thickness(0, 0, 0, heightDp)
               : new Thickness(0);

            // Keyboard opened: the form shifted up, so scroll the focused field back into view.
            if (keyboardOpen && _focusedField is not null)
               await RootScrollView.ScrollToAsync(_focusedField, ScrollToPosition.MakeVisible, true);
         });
      }

      private void OnUsernameHandlerChanged(object sender, EventArgs e)
      {
         // Unsubscribed first so the focus happens only on the first handler attach.
         UsernameEntry.HandlerChanged -= OnUsernameHandlerChanged;
         UsernameEntry.Focus();
      }

      private void OnUsernameTextChanged(object sender, TextChangedEventArgs e)
      {
         // Touched is judged from the new text, so clearing the field returns it to the neutral
         // stroke.
         UpdateEntryState(UsernameEntry, UsernameBorder, _viewModel.IsUsernameLocalValid, !string.IsNullOrEmpty(e.NewTextValue), UsernameEntry.IsFocused);
         _isUsernameValid = _viewModel.IsUsernameLocalValid;
         RecomputeFormValidity();
      }

      private void OnUsernameFocused(object sender, FocusEventArgs e)
      {
         _focusedField = UsernameEntry;
         UpdateEntryState(UsernameEntry, UsernameBorder, _viewModel.IsUsernameLocalValid, !string.IsNullOrEmpty(UsernameEntry.Text), true);
      }

      private void OnUsernameUnfocused(object sender, FocusEventArgs e)
      {
         UpdateEntryState(UsernameEntry, UsernameBorder, _viewModel.IsUsernameLocalValid, !string.IsNullOrEmpty(UsernameEntry.Text), false);
      }

      private void OnPasswordTextChanged(object sender, TextChangedEventArgs e)
      {
         SetPasswordState();
         _isPasswordValid = _viewModel.IsPasswordLocalValid;
         RecomputeFormValidity();
      }

      private void OnPasswordFocused(object sender, FocusEventArgs e)
      {
         _focusedField = PasswordEntry;
         UpdateEntryState(PasswordEntry, PasswordBorder, _viewModel.IsPasswordLocalValid, !string.IsNullOrEmpty(PasswordEntry.Text), true);
      }

      private void OnPasswordUnfocused(object sender, FocusEventArgs e)
      {
         UpdateEntryState(PasswordEntry, PasswordBorder, _viewModel.IsPasswordLocalValid, !string.IsNullOrEmpty(PasswordEntry.Text), false);
      }

      private void OnPukTextChanged(object sender, TextChangedEventArgs e)
      {
         UpdateEntryState(PukEntry, PukBorder, _viewModel.IsPukLocalValid, !string.IsNullOrEmpty(e.NewTextValue), PukEntry.IsFocused);
         _isPukValid = _viewModel.IsPukLocalValid;
         RecomputeFormValidity();
      }

      private void OnPukFocused(object sender, FocusEventArgs e)
      {
         _focusedField = PukEntry;
         UpdateEntryState(PukEntry, PukBorder, _viewModel.IsPukLocalValid, !string.IsNullOrEmpty(PukEntry.Text), true);
      }

      private void OnPukUnfocused(object sender, FocusEventArgs e)
      {
         UpdateEntryState(PukEntry, PukBorder, _viewModel.IsPukLocalValid, !string.IsNullOrEmpty(PukEntry.Text), false);
      }

      private void SetPasswordState()
      {
         bool hasText = !string.IsNullOrEmpty(PasswordEntry.Text);
         Color stateColor = UpdateEntryState(PasswordEntry, PasswordBorder, _viewModel.IsPasswordLocalValid, hasText, PasswordEntry.IsFocused);
         ToggleIcon.TextColor = stateColor;
      }

      // Required fields depend on which auth path (password vs PUK) the view model has exposed.
      private bool IsFormComplete()
      {
         if (!_isUsernameValid) return false;
         // Example: a valid username and PUK with an empty password completes the form in PUK mode
         // but not in password mode.
         return _viewModel.IsPukMode ? _isPukValid : _isPasswordValid;
      }

      private void RecomputeFormValidity()
      {
         bool isValid = IsFormComplete();
         // The page pushes its own validity result into the view model's IsFormValid.
         _viewModel.IsFormValid = isValid;
         UpdateLoginButtonColors(isValid);
      }

      private void UpdateLoginButtonColors(bool isValid)
      {
         LoginButton.BackgroundColor = isValid
            ? Token("AccentLight", "AccentDark")
            : Token("ButtonDisabledLight", "ButtonDisabledDark");
         LoginButton.TextColor = isValid
            ? Token("OnAccentLight", "OnAccentDark")
            : Token("TextMutedLight", "TextMutedDark");
      }

      private void TogglePasswordVisibility_Tapped(object sender, EventArgs e)
      {
         if (PasswordEntry is not null)
         {
            PasswordEntry.IsPassword = !PasswordEntry.IsPassword;
            ToggleIcon.Text = PasswordEntry.IsPassword ? "\uf070" : "\uf06e";
         }
      }

      private Color UpdateEntryState(BorderlessEntry entry, Border border, bool isValid, bool isTouched, bool isFocused)
      {
         Color newStroke;
         if (!isTouched)
         {
            // Untouched: a subtle stroke; gets a focus accent only while editing.
            newStroke = isFocused ? Token("FocusLight", "FocusDark") : Token("BorderStrongLight", "BorderStrongDark");
         }
         else
         {
            // Touched: green (valid) / red (invalid).
            newStroke = isValid ? Token("SuccessLight", "SuccessDark") : Token("DangerLight", "DangerDark");
         }

         border.Stroke = newStroke;
         entry.TextColor = isTouched ? newStroke : Token("TextPrimaryLight", "TextPrimaryDark");
         return newStroke;
      }

      // Resolve a color resource token for the active theme instead of hardcoding Colors.*.
      private static Color Token(string lightKey, string darkKey)
      {
         bool isDark = Application.Current?.RequestedTheme == AppTheme.Dark;
         // A missing resource key throws.
         return (Color)Application.Current.Resources[isDark ? darkKey : lightKey];
      }

      private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (e.PropertyName == nameof(LoginViewModel.IsBusy))
         {
            SetBusyState(_viewModel.IsBusy);
         }
         else if (e.PropertyName == nameof(LoginViewModel.IsPukMode))
         {
            OnPukModeChanged();
         }
      }

      // Password ⇄ PUK: re-evaluate form validity (PUK mode flips which required field
      // gates the OK button) and, on entering PUK mode, focus the PUK field.
      private void OnPukModeChanged()
      {
         RecomputeFormValidity();

         if (!_viewModel.IsPukMode)
            return;

         // The mode is checked again after the 150 ms delay, since it may have flipped back to
         // password mode in the meantime.
         Dispatcher.DispatchDelayed(TimeSpan.FromMilliseconds(150), () =>
         {
            if (_viewModel.IsPukMode)
               PukEntry.Focus();
         });
      }

      private void SetBusyState(bool isBusy)
      {
         LoginBusyIndicator.IsVisible = isBusy;
         LoginBusyIndicator.IsRunning = isBusy;
         LoginButton.IsEnabled = !isBusy;
         if (isBusy)
         {
            LoginButton.BackgroundColor = Token("ButtonDisabledLight", "ButtonDisabledDark");
            LoginButton.TextColor = Token("TextMutedLight", "TextMutedDark");
         }
         else
         {
            // When busy ends, colours follow IsFormComplete, which honours the current mode.
            UpdateLoginButtonColors(IsFormComplete());
         }

         // Disabled entries are also skipped by OnResizeSettled.
         UsernameEntry.IsEnabled = !isBusy;
         PasswordEntry.IsEnabled = !isBusy;
         PukEntry.IsEnabled = !isBusy;

         CreateAccountTapArea.IsEnabled = !isBusy;
         CreateAccountLinkSpan.TextColor = isBusy ? Token("TextMutedLight", "TextMutedDark") : Token("AccentStrongLight", "AccentStrongDark");

         BackToLoginTapArea.IsEnabled = !isBusy;
         BackToLoginLabel.TextColor = isBusy ? Token("TextMutedLight", "TextMutedDark") : Token("AccentStrongLight", "AccentStrongDark");
      }

      /// <summary>
      /// Return on either entry submits through the same command, and only when it allows it.
      /// </summary>
      private void OnPasswordEntry_Completed(object sender, EventArgs e)
      {
         if (_viewModel.LoginCommand.CanExecute(null))
         {
            _viewModel.LoginCommand.Execute(null);
         }
      }

      private void OnPukEntry_Completed(object sender, EventArgs e)
      {
         if (_viewModel.LoginCommand.CanExecute(null))
         {
            _viewModel.LoginCommand.Execute(null);
         }
      }
   }
}

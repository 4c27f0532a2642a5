using System.ComponentModel;
using LannoTro.Controls;

namespace LannoTro.Views;

/// <summary>
/// Shows the privacy policy and blocks onboarding continuation until the user accepts it.
/// </summary>
public partial class PrivacyPolicyView : AppContentPage
{
    private readonly LannoTro.ViewModels.PrivacyPolicyViewModel _viewModel;

    /// <summary>
    /// Initializes the page with its bound view model.
    /// </summary>
    public PrivacyPolicyView(LannoTro.ViewModels.PrivacyPolicyViewModel viewModel)
    {
        // Creates the controls in code; the fields used below are null until this runs.
        InitializeComponent();

        _viewModel = viewModel;
        BindingContext = viewModel;
        // Seeds the unaccepted colours, because no property change has arrived yet.
        UpdateContinueButtonColors(false);
    }

    /// <summary>
    /// Positions the page at the top and puts focus on the privacy checkbox when the page appears.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        // The handler is attached only while the page is visible and is detached in
        // OnDisappearing.
        _viewModel.PropertyChanged += OnViewModelPropertyChanged;
        // Fire-and-forget, with no animation, so every appearance starts at the top.
        _ = MainScrollView.ScrollToAsync(x: 0, y: 0, animated: false);
        FocusPrivacyCheckBox();
    }

    /// <summary>
    /// Removes the view model bindings handler when the page disappears.
    /// </summary>
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _viewModel.PropertyChanged -= OnViewModelPropertyChanged;
    }

    /// <summary>
    /// Requests focus on the hidden checkbox so TV remotes can select and toggle it directly.
    /// </summary>
    private void FocusPrivacyCheckBox()
    {
        if (PrivacyCheckBox.Handler is not null)
        {
            PrivacyCheckBox.Focus();
        }
        else
        {
            // The handler detaches itself, so a late handler focuses the checkbox once.
            PrivacyCheckBox.HandlerChanged += OnPrivacyCheckBoxHandlerChanged;
        }
    }

    /// <summary>
    /// Applies delayed checkbox focus once its platform handler becomes available.
    /// </summary>
    private void OnPrivacyCheckBoxHandlerChanged(object? sender, EventArgs e)
    {
        PrivacyCheckBox.HandlerChanged -= OnPrivacyCheckBoxHandlerChanged;
        PrivacyCheckBox.Focus();
    }

    /// <summary>
    /// Toggles the hidden checkbox when its visible label is tapped.
    /// </summary>
    private void OnPrivacyLabelTapped(object? sender, EventArgs e)
    {
        // The change reaches PrivacyAccepted through the IsChecked binding, which then repaints
        // the button.
        PrivacyCheckBox.IsChecked = !PrivacyCheckBox.IsChecked;
    }

    /// <summary>
    /// Updates the busy state and restores the correct continue-button token colors.
    /// </summary>
    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(LannoTro.ViewModels.PrivacyPolicyViewModel.IsBusy))
        {
            SetBusyState(_viewModel.IsBusy);
            return;
        }

        // Colours are left alone while busy; SetBusyState repaints from PrivacyAccepted when busy
        // ends.
        if (e.PropertyName is nameof(LannoTro.ViewModels.PrivacyPolicyViewModel.PrivacyAccepted) && !_viewModel.IsBusy)
        {
            UpdateContinueButtonColors(_viewModel.PrivacyAccepted);
        }
    }

    /// <summary>
    /// Shows or hides the continue-button busy indicator and disables repeated taps while work is running.
    /// </summary>
    private void SetBusyState(bool isBusy)
    {
        ContinueBusyIndicator.IsVisible = isBusy;
        ContinueBusyIndicator.IsRunning = isBusy;
        // IsEnabled is set only here. UpdateContinueButtonColors changes colours alone.
        ContinueButton.IsEnabled = !isBusy;

        if (isBusy)
        {
            ContinueButton.BackgroundColor = Token("Surface2Light", "Surface2Dark");
            ContinueButton.TextColor = Token("TextMutedLight", "TextMutedDark");
            return;
        }

        UpdateContinueButtonColors(_viewModel.PrivacyAccepted);
    }

    /// <summary>
    /// Uses accent colors when privacy is accepted and muted colors while the continue action is locked.
    /// </summary>
    private void UpdateContinueButtonColors(bool isValid)
    {
        ContinueButton.BackgroundColor = isValid ? Token("AccentLight", "AccentDark") : Token("Surface2Light", "Surface2Dark");
        ContinueButton.TextColor = isValid ? Token("OnAccentLight", "OnAccentDark") : Token("TextMutedLight", "TextMutedDark");
    }

    /// <summary>
    /// Reads a theme-aware color token from application resources.
    /// </summary>
    private static Color Token(string lightKey, string darkKey)
    {
        // The null check covers only the theme read; the indexer line still requires
        // Application.Current.
        bool dark = Application.Current?.RequestedTheme == AppTheme.Dark;
        return (Color)Application.Current!.Resources[dark ? darkKey : lightKey];
    }
}

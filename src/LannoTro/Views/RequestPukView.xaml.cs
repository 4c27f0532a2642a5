/*
 * Binds the PUK request view model, asks it to reset its state each time the page appears, and
 * toggles masking of the current-password entry.
 */
using LannoTro.Controls;
using LannoTro.ViewModels;

namespace LannoTro.Views;

/// <summary>
/// Asks for the current password before a new PUK is sent by SMS.
/// </summary>
public partial class RequestPukView : AppContentPage
{
    private const string EyeSlashGlyph = "\uF070";
    private const string EyeGlyph = "\uF06E";

    private readonly RequestPukViewModel _viewModel;

    public RequestPukView(RequestPukViewModel viewModel) : base(true, null)
    {
        InitializeComponent();

        _viewModel = viewModel;
        BindingContext = viewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _viewModel.PrepareOnAppearing();
    }

    /// <summary>
    /// The icon follows the new masking state: EyeSlashGlyph while the text is hidden, EyeGlyph
    /// while it is shown.
    /// </summary>
    private void TogglePasswordVisibility_Tapped(object? sender, EventArgs e)
    {
        CurrentPasswordEntry.IsPassword = !CurrentPasswordEntry.IsPassword;
        ToggleIcon.Text = CurrentPasswordEntry.IsPassword ? EyeSlashGlyph : EyeGlyph;
    }
}

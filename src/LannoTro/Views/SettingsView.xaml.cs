using LannoTro.Controls;
using LannoTro.ViewModels;

namespace LannoTro.Views;

/// <summary>
/// Lets the user choose the language, theme, dominant hand, idle timeout and transfer options.
/// </summary>
public partial class SettingsView : AppContentPage
{
    private readonly SettingsViewModel _viewModel;

    public SettingsView(SettingsViewModel viewModel) : base(true)
    {
        InitializeComponent();

        _viewModel = viewModel;
        BindingContext = viewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, not only at construction, so returning to the page refreshes
        // its view model.
        _viewModel.RefreshOnAppearing();
    }
}

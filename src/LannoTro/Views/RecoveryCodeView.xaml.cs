using LannoTro.Controls;
using LannoTro.ViewModels;

namespace LannoTro.Views;

/// <summary>
/// Shows the recovery code issued at registration until the user confirms it has been saved.
/// </summary>
public partial class RecoveryCodeView : AppContentPage
{
    private readonly RecoveryCodeViewModel _viewModel;

    public RecoveryCodeView(RecoveryCodeViewModel viewModel) : base(false, null)
    {
        InitializeComponent();

        _viewModel = viewModel;
        BindingContext = viewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, not only the first.
        _viewModel.PrepareOnAppearing();
    }
}

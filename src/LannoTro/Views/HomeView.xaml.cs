using LannoTro.ViewModels;

namespace LannoTro.Views;

/// <summary>
/// Interface graphique de la page d'accueil ObleVex.
/// </summary>
public partial class HomeView : LannoTro.Controls.AppContentPage
{
    private readonly HomeViewModel _viewModel;

    public HomeView(HomeViewModel viewModel)
        : base(true)
    {
        InitializeComponent();
        _viewModel = viewModel;
        // The injected view model is the page's only state; there is no further code-behind logic.
        BindingContext = viewModel;
    }
}

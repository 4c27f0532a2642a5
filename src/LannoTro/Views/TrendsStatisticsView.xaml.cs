/*
 * Page for trend statistics whose appearing and disappearing attach and detach the view model's
 * chrome listener and start trend loading.
 */
using LannoTro.Controls;
using LannoTro.ViewModels;

namespace LannoTro.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class TrendsStatisticsView : AppContentPage
{
    private readonly TrendsStatisticsViewModel _viewModel;

    public TrendsStatisticsView(TrendsStatisticsViewModel viewModel)
    {
        InitializeComponent();

        _viewModel = viewModel;
        BindingContext = viewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        _viewModel.AttachChromeListener();
        // Loading runs without being awaited, so the page shows before trends arrive.
        _ = _viewModel.LoadTrendsAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _viewModel.DetachChromeListener();
    }
}

using LannoTro.Controls;
using LannoTro.ViewModels;

namespace LannoTro.Views;

public partial class TrendsStatisticsView : AppContentPage
{
    public TrendsStatisticsView(TrendsStatisticsViewModel viewModel)
    {
        InitializeComponent();

        BindingContext = viewModel;
    }
}

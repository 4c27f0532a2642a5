/*
 * Statistics page whose XAML bindings read from a view model passed in through the constructor.
 */
using LannoTro.Controls;
using LannoTro.ViewModels;

namespace LannoTro.Views;

public partial class StatisticsView : AppContentPage
{
    public StatisticsView(StatisticsViewModel viewModel)
        : base(true, "Statistics")
    {
        // Set before the XAML loads, so its bindings first resolve against this view model.
        BindingContext = viewModel;
        InitializeComponent();
    }
}

/*
 * Shows statistics by binding the page to its injected view model and the donut chart card to that
 * model's DonutCard, and ties the view model's chrome listener to page visibility.
 */
using LannoTro.ViewModels;

namespace LannoTro.Views
{
    public partial class GlobalStatisticsView : Controls.AppContentPage
    {
        private readonly GlobalStatisticsViewModel _viewModel;

        public GlobalStatisticsView(GlobalStatisticsViewModel viewModel)
            : base(true, "Statistics")
        {
            InitializeComponent();

            _viewModel = viewModel;
            BindingContext = _viewModel;

            DonutChartCard.BindingContext = _viewModel.DonutCard;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.AttachChromeListener();
            // Not awaited, so the page returns before loading finishes; data reloads on each
            // appearance.
            _viewModel.LoadAllStatisticsAsync();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _viewModel.DetachChromeListener();
        }

        private async void OnBackTapped(object sender, TappedEventArgs e)
        {
            // A tap does nothing while the command reports it cannot run.
            if (_viewModel.GoBackCommand.CanExecute(null))
                await _viewModel.GoBackCommand.ExecuteAsync(null);
        }
    }
}

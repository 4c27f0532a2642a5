using LannoTro.Controls;
using LannoTro.ViewModels;
using LannoTro.Services;

namespace LannoTro.Views;

public partial class TagStatisticsView : AppContentPage
{
    public TagStatisticsView()
    {
        InitializeComponent();
        BindingContext = new TagStatisticsViewModel();

        // Subscribe to language changes
        MessagingCenter.Subscribe<object>(this, "LanguageChanged", (sender) => OnLanguageChanged());
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        if (BindingContext is TagStatisticsViewModel viewModel)
        {
            // Defer loading to ensure UI has rendered with theme colors first
            Microsoft.Maui.Dispatching.Dispatcher.GetForCurrentThread()?.Dispatch(async () =>
            {
                await Task.Delay(50); // Small delay to ensure theme is fully rendered
                await viewModel.LoadStatisticsAsync();
            });
        }
    }

    private void OnLanguageChanged()
    {
        // Refresh the entire viewmodel translations
        if (BindingContext is TagStatisticsViewModel viewModel)
        {
            Microsoft.Maui.Dispatching.Dispatcher.GetForCurrentThread()?.Dispatch(() =>
            {
                viewModel.UpdateTranslations();
            });
        }
    }
}

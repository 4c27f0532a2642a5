using LannoTro.Controls;
using LannoTro.ViewModels;
using LannoTro.Services;

namespace LannoTro.Views;

public partial class TagStatisticsView : AppContentPage
{
    public TagStatisticsView(TagStatisticsViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
        viewModel.RedrawRequested += OnAfterRender;
        Helpers.ThemeSync.Track(WordCloudGraphicsView, viewModel.SetTheme);

        // Subscribe to language changes
        LocalizationResourceManager.Instance.PropertyChanged += (sender, e) => OnLanguageChanged();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        if (BindingContext is TagStatisticsViewModel viewModel)
        {
            viewModel.AttachChromeListener();
            // Defer loading to ensure UI has rendered with theme colors first
            Microsoft.Maui.Dispatching.Dispatcher.GetForCurrentThread()?.Dispatch(async () =>
            {
                await Task.Delay(50); // Small delay to ensure theme is fully rendered
                await viewModel.LoadTagsAsync();
            });
        }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        (BindingContext as TagStatisticsViewModel)?.DetachChromeListener();
    }

    private void OnLanguageChanged()
    {
        // Refresh the entire viewmodel translations
        if (BindingContext is TagStatisticsViewModel viewModel)
        {
            Microsoft.Maui.Dispatching.Dispatcher.GetForCurrentThread()?.Dispatch(() =>
            {
                _ = viewModel.LoadTagsAsync();
            });
        }
    }
}

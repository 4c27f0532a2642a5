/*
 * Binds the page to a tag statistics view model and redraws whenever the model asks. On appearing,
 * it attaches the chrome listener, syncs the word cloud's theme to the model, subscribes to
 * language changes and loads tags after a short dispatched delay. Disappearing reverses the
 * chrome, theme and language hooks.
 */
using LannoTro.Controls;
using LannoTro.ViewModels;
using LannoTro.Services;

namespace LannoTro.Views;

public partial class TagStatisticsView : AppContentPage
{
    /// <summary>
    /// The ??= assignment creates this once per appearance, and disappearing disposes and nulls it
    /// so the next appearance tracks afresh.
    /// </summary>
    private Helpers.ThemeSync? _themeSync;

    public TagStatisticsView(TagStatisticsViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
        // Subscribed in the constructor rather than OnAppearing, so it persists across appear and
        // disappear cycles.
        viewModel.RedrawRequested += OnAfterRender;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        if (BindingContext is TagStatisticsViewModel viewModel)
        {
            viewModel.AttachChromeListener();
            _themeSync ??= Helpers.ThemeSync.Track(WordCloudGraphicsView, viewModel.SetTheme);

            // Subscribe to language changes
            LocalizationResourceManager.Instance.PropertyChanged += OnLanguageChanged;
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
        // Mirrors the += in OnAppearing; without it each appearance would add a handler and reload
        // tags repeatedly per language change.
        LocalizationResourceManager.Instance.PropertyChanged -= OnLanguageChanged;
        _themeSync?.Dispose();
        _themeSync = null;
    }

    private void OnLanguageChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Refresh the entire viewmodel translations
        if (BindingContext is TagStatisticsViewModel viewModel)
        {
            Microsoft.Maui.Dispatching.Dispatcher.GetForCurrentThread()?.Dispatch(() =>
            {
                // The task is discarded, so the reload runs fire-and-forget.
                _ = viewModel.LoadTagsAsync();
            });
        }
    }
}

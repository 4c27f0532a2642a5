/*
 * Code-behind for a page that shows search results as a grid of cards backed by a results view
 * model. Appearing collapses the bottom bar and starts the view model's initialization without
 * awaiting it. Disappearing restores the bar and closes any open preview or tags overlay. Size
 * changes set the column count, and taps on cards and their action views load previews, metadata,
 * tags or deletions through the view model.
 */
using ObleVex.Core.Languages;
using LannoTro.Controls;
using LannoTro.ViewModels;

namespace LannoTro.Views;

public partial class ResultsGridView : AppContentPage
{
    private const int GridCardTargetWidth = 160;
    private const int MinGridColumnSpan = 2;

    private readonly ResultsGridViewModel _viewModel;

    public ResultsGridView(ResultsGridViewModel viewModel)
        : base(true)
    {
        _viewModel = viewModel;
        // The binding context is set before InitializeComponent so the XAML bindings have their
        // source when they are created.
        BindingContext = _viewModel;
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        CollapseBottomBar();
        // The task is discarded so the page appears without waiting for loading to finish.
        _ = _viewModel.InitializeAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ExpandBottomBar();
        HideMediaPreview();
        HideTagsOverlay();
    }

    private async void OnBackToChatTapped(object? sender, TappedEventArgs e)
    {
        await Shell.Current.GoToAsync("..");
    }

    private void OnContentAreaSizeChanged(object? sender, EventArgs e)
    {
        // Skips size reports made before the area has been measured.
        if (ContentArea.Width <= 0)
        {
            return;
        }

        // For example, a width of 500 gives 500 / 160 = 3.125, truncated to 3 columns, while a
        // width of 250 gives 1, which is raised to the minimum of 2.
        var cardsPerRow = (int)(ContentArea.Width / GridCardTargetWidth);
        _viewModel.GridColumnSpan = Math.Max(MinGridColumnSpan, cardsPerRow);
    }

    private async void OnResultCardTapped(object? sender, TappedEventArgs e)
    {
        if (sender is not Element element ||
            element.BindingContext is not ObleVex.Core.Models.SearchResultItem item)
        {
            return;
        }

        // The loading state shows first; a null preview means nothing to show, so the preview is
        // hidden again.
        ShowMediaPreviewLoading();
        var preview = await _viewModel.LoadPreviewAsync(item);
        if (preview is null)
        {
            HideMediaPreview();
            return;
        }

        ShowMediaPreview(preview);
    }

    private async void OnResultActionsMetadataTapped(object? sender, ObleVex.Core.Models.SearchResultItem item)
    {
        var actionsView = sender as ResultActionsView;
        actionsView?.SetMetadataBusy(true);

        try
        {
            // Generation runs on a thread-pool thread so the UI (including the
            // busy indicator above) stays responsive while it is computed.
            var content = await Task.Run(() => _viewModel.BuildMetadataPreview(item));
            ShowMediaPreview(content);
        }
        finally
        {
            actionsView?.SetMetadataBusy(false);
        }
    }

    private async void OnResultActionsTagsTapped(object? sender, ObleVex.Core.Models.SearchResultItem item)
    {
        var actionsView = sender as ResultActionsView;
        actionsView?.SetTagsBusy(true);

        try
        {
            // The overlay stays in its loading state until an editor arrives or it is hidden.
            ShowTagsOverlayLoading();
            var editor = await _viewModel.LoadTagsPreviewAsync(item);
            if (editor is not null)
            {
                ShowTagsOverlay(editor);
                return;
            }

            HideTagsOverlay();
        }
        finally
        {
            // The finally block clears the busy flag even if loading throws.
            actionsView?.SetTagsBusy(false);
        }
    }

    private async void OnResultActionsDeleteTapped(object? sender, ObleVex.Core.Models.SearchResultItem item)
    {
        var confirmed = await DisplayAlertAsync(
            Language.UI_ConfirmContentDeleteTitleText,
            string.Format(Language.UI_ConfirmContentDeleteMessageText, item.FileName),
            Language.UI_YesUpperText,
            Language.UI_NoUpperText);

        if (!confirmed)
        {
            return;
        }

        var actionsView = sender as ResultActionsView;
        // The busy state is set only after confirmation, so declining leaves the view untouched.
        actionsView?.SetDeleteBusy(true);

        try
        {
            await _viewModel.DeleteResultAsync(item);
        }
        finally
        {
            actionsView?.SetDeleteBusy(false);
        }
    }
}

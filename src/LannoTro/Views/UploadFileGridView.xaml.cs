/*
 * Shows upload files in a grid whose column count follows the content area's width. The page hides
 * the bottom bar while shown and restores it when left. Each appearance re-runs the view model's
 * Initialize. Remove and cancel actions pass straight to the view model, while the error-detail
 * action shows the file's error text in an alert.
 */
using ObleVex.Core.Models;
using LannoTro.Controls;
using LannoTro.ViewModels;
using Lang = ObleVex.Core.Languages;

namespace LannoTro.Views;

public partial class UploadFileGridView : AppContentPage
{
    const int GridCardTargetWidth = 160;
    const int MinGridColumnSpan = 2;

    readonly UploadFileGridViewModel _viewModel;

    public UploadFileGridView(UploadFileGridViewModel viewModel)
    {
        BindingContext = _viewModel = viewModel;
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        CollapseBottomBar();
        _viewModel.Initialize();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ExpandBottomBar();
    }

    async void OnBackToChatTapped(object? sender, TappedEventArgs e)
        => await Shell.Current.GoToAsync("..");

    void OnContentAreaSizeChanged(object? sender, EventArgs e)
    {
        // Skips layout passes before the area has a real width.
        if (ContentArea.Width <= 0) return;
        // Truncates the width to whole cards: 500 / 160 gives 3 columns, and 250 gives 1, which
        // the next line raises to the minimum of 2.
        var columns = (int)(ContentArea.Width / GridCardTargetWidth);
        _viewModel.GridColumnSpan = Math.Max(MinGridColumnSpan, columns);
    }

    void OnUploadFileActionsRemoveTapped(object? sender, UploadFileItem item)
        => _viewModel.RemoveFile(item);

    void OnUploadFileActionsCancelTapped(object? sender, UploadFileItem item)
        => _viewModel.CancelUpload(item);

    async void OnUploadFileActionsErrorDetailTapped(object? sender, UploadFileItem item)
    {
        if (string.IsNullOrWhiteSpace(item.ErrorMessage))
            return;

        string? resolved = null;
        try
        {
            // Treats the stored message as a resource key. A thrown lookup leaves resolved null,
            // so the alert falls back to the raw message.
            resolved = Lang.Language.ResourceManager.GetString(item.ErrorMessage);
        }
        catch
        {
        }

        await DisplayAlertAsync(Lang.Language.UI_UploadFilesAlertTitleText, resolved ?? item.ErrorMessage, Lang.Language.UI_OkUpperText);
    }
}

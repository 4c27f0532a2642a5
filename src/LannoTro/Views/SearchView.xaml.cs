/*
 * Code-behind for a chat-style search page. It orders the composer layout from a stored left-hand
 * setting, forwards taps on result cards and result actions to SearchViewModel, and shows or hides
 * preview and tag overlays around the awaited results. Mic press and release come from pointer
 * events on the WinUI view behind MicButtonBorder, wired once its handler exists, and run the view
 * model's listening commands. Appearing and disappearing collapse or expand the bottom bar, and
 * every chat size change scrolls to the bottom.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Layouts;
using System;
using System.Threading.Tasks;
using ObleVex.Core.Graphics;
using ObleVex.Core.Languages;
using ObleVex.Core.Services;
using LannoTro.Controls;
using LannoTro.Models;
using LannoTro.ViewModels;

namespace LannoTro.Views;

public partial class SearchView : AppContentPage
{
    private readonly SearchViewModel _viewModel;

    public SearchView(SearchViewModel viewModel) : base(true, "Search")
    {
        InitializeComponent();
        _viewModel = viewModel;
        BindingContext = viewModel;

        var localSettingsStore = IPlatformApplication.Current!.Services.GetRequiredService<ILocalSettingsStore>();
        // Defaults to false when the setting is absent; true reverses the order of
        // ComposerLayout's children.
        var mirrorForLeftHand = localSettingsStore.Get<bool>("MirrorForLeftHand", false);
        ComposerLayout.Direction = mirrorForLeftHand ? FlexDirection.ColumnReverse : FlexDirection.Column;

        // --- HANDLE TOUCH DOWN / UP ON WINDOWS CONTROL ---
        MicButtonBorder.HandlerChanged += OnMicButtonBorderHandlerChanged;

        // Keeps the newest chat content in view as the stack grows.
        ChatStackLayout.SizeChanged += OnChatStackLayoutSizeChanged;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Paired with ExpandBottomBar in OnDisappearing, so the bar is collapsed only while this
        // page is shown.
        CollapseBottomBar(true);
        _viewModel.EnsureWelcomeMessage();
        _viewModel.OnPageAppearing();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ExpandBottomBar(true);
        // Leaving the page closes any open media preview and tags overlay.
        HideMediaPreview();
        HideTagsOverlay();
    }

    private async void OnResultCardTapped(object sender, TappedEventArgs e)
    {
        // Anything other than a bound ChatMessage with a non-null Result is ignored.
        if (sender is not BindableObject { BindingContext: ChatMessage { Result: { } result } })
            return;

        // The loading state appears before the await; a null preview closes it again instead of
        // leaving it open.
        ShowMediaPreviewLoading();

        var previewContent = await _viewModel.LoadPreviewAsync(result);

        if (previewContent is null)
        {
            HideMediaPreview();
            return;
        }

        ShowMediaPreview(previewContent);
    }

    private async void OnResultActionsMetadataTapped(object sender, ObleVex.Core.Models.SearchResultItem item)
    {
        var actionsView = sender as ResultActionsView;
        actionsView?.SetMetadataBusy(true);

        try
        {
            // Task.Run keeps the metadata build off the UI thread, and the await resumes on the UI
            // context for ShowMediaPreview.
            var previewContent = await Task.Run(() => _viewModel.BuildMetadataPreview(item));
            ShowMediaPreview(previewContent);
        }
        finally
        {
            // Clears the busy state even if building the preview throws.
            actionsView?.SetMetadataBusy(false);
        }
    }

    private async void OnResultActionsTagsTapped(object sender, ObleVex.Core.Models.SearchResultItem item)
    {
        var actionsView = sender as ResultActionsView;
        actionsView?.SetTagsBusy(true);

        try
        {
            ShowTagsOverlayLoading();
            // A null result hides the loading overlay; either way the finally block clears the
            // busy flag.
            var tagsContent = await _viewModel.LoadTagsPreviewAsync(item);

            if (tagsContent is not null)
            {
                ShowTagsOverlay(tagsContent);
                return;
            }

            HideTagsOverlay();
        }
        finally
        {
            actionsView?.SetTagsBusy(false);
        }
    }

    private async void OnResultActionsDeleteTapped(object sender, ObleVex.Core.Models.SearchResultItem item)
    {
        // Confirmation comes before any busy state, so declining leaves the actions view
        // untouched.
        var confirmed = await DisplayAlertAsync(
            Language.UI_ConfirmContentDeleteTitleText,
            string.Format(Language.UI_ConfirmContentDeleteMessageText, item.FileName),
            Language.UI_YesUpperText,
            Language.UI_NoUpperText);

        if (!confirmed)
            return;

        var actionsView = sender as ResultActionsView;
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

    private async void OnViewAllResultsTapped(object sender, TappedEventArgs e)
    {
        // Only a ChatMessage with non-null SearchTags leads to navigation.
        if (sender is not Element { BindingContext: ChatMessage msg } ||
            msg.SearchTags is not { } tags)
            return;

        _viewModel.PrepareResultsGridNavigation(tags, msg.Filters);
        // Both calls run before GoToAsync, so their state is set by the time this page disappears.
        _viewModel.SuppressNextCleanup();
        await Shell.Current.GoToAsync("ResultsGrid");
    }

    private async void OnMicPressed()
    {
        if (!_viewModel.IsVoiceAllowed) return;
        await _viewModel.StartListeningCommand.ExecuteAsync(null);
    }

    private async void OnMicReleased()
    {
        // Read before stopping, so the vibration signals only a release that ended an active
        // listen.
        bool wasListening = _viewModel.IsListening;
        await _viewModel.StopListeningCommand.ExecuteAsync(null);

        if (wasListening)
        {
            try
            {
                // A 200 ms pulse; devices without vibration throw FeatureNotSupportedException,
                // which is caught.
                Vibration.Default.Vibrate(TimeSpan.FromMilliseconds(200));
            }
            catch (FeatureNotSupportedException)
            {
                // Vibration not supported on this device — ignore silently
            }
        }
    }

    private void OnMicButtonBorderHandlerChanged(object sender, EventArgs e)
    {
        // Returns until a handler with a native view is attached.
        if (MicButtonBorder.Handler is not { PlatformView: { } platformView })
            return;

        // The cast assumes the WinUI platform view is a FrameworkElement.
        var winUIButton = (Microsoft.UI.Xaml.FrameworkElement)platformView;

        winUIButton.PointerPressed += (s, args) => { OnMicPressed(); };
        winUIButton.PointerReleased += (s, args) => { OnMicReleased(); };
        // Cancel and capture loss also count as release, so listening stops when the pointer is
        // lost without a normal release.
        winUIButton.PointerCanceled += (s, args) => { OnMicReleased(); };
        winUIButton.PointerCaptureLost += (s, args) => { OnMicReleased(); };
    }

    private async void OnChatStackLayoutSizeChanged(object? sender, EventArgs e)
    {
        // Scrolls to the full content height without animation.
        await ChatScrollView.ScrollToAsync(0, ChatScrollView.ContentSize.Height, false);
    }
}

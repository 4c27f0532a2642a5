/*
 * Pages through the current session's search results: InitializeAsync resets the offset and bumps
 * a load generation, then LoadPageAsync builds a ContentRequest from the session's tags, its
 * latest filters and the four category toggles, fetches PageSize items and appends them to
 * VisibleResults. LoadMoreAsync fetches the next page from the stored offset. Closing the filter
 * overlay reloads from the first page, so toggle changes take effect only then. A guard keeps at
 * least one category toggle on. Item actions are handed to the result content service, and a
 * deletion also trims the list and the offset.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Languages;
using ObleVex.Core.Models;
using ObleVex.Core.Models.Requests;
using ObleVex.Core.Models.Responses;
using ObleVex.Core.Services;
using LannoTro.Models;
using LannoTro.Services;

namespace LannoTro.ViewModels;

/// <summary>
/// ViewModel for the "Results Grid" control. Loads the current page of search results
/// with incremental paging (<see cref="PageSize"/> = 24) and handles item actions (download,
/// preview, tags, delete) through <see cref="IResultContentService"/>.
/// </summary>
public partial class ResultsGridViewModel : ObservableObject, IResettableViewModel
{
    private const string LogCtx = nameof(ResultsGridViewModel);
    /// <summary>
    /// Used both as the request's Top and as the test for whether another page may exist.
    /// </summary>
    private const int PageSize = 24;

    private readonly IContentInfoService _contentInfoService;
    private readonly ISessionService _sessionService;
    private readonly IAlertService _alertService;
    private readonly IResultContentService _resultContentService;
    private readonly IServiceErrorHandler _errorHandler;

    /// <summary>
    /// Server offset of the next page; grows by PageSize per loaded page and shrinks by one per
    /// deleted item.
    /// </summary>
    private int _currentSkip;
    /// <summary>
    /// Generation counter bumped by every InitializeAsync; a response that arrives after a bump is
    /// discarded.
    /// </summary>
    private int _pageLoadSequence;
    /// <summary>
    /// Set while GuardLastActiveToggle restores a toggle, so the change handler fired by that
    /// restore returns at once.
    /// </summary>
    private bool _suppressToggleGuard;

    /// <summary>Collection of results loaded so far (for incremental loading).</summary>
    public ObservableCollection<SearchResultItem> VisibleResults { get; } = new();

    // Loading / paging state
    [ObservableProperty]
    public partial bool IsLoadingFiles { get; set; }

    [ObservableProperty]
    public partial bool IsLoadingMore { get; set; }

    [ObservableProperty]
    public partial bool HasMoreResults { get; set; } = true;

    // Filter by category toggles
    [ObservableProperty]
    public partial bool IsDocumentsEnabled { get; set; } = true;

    [ObservableProperty]
    public partial bool IsPicturesEnabled { get; set; } = true;

    [ObservableProperty]
    public partial bool IsMultimediaEnabled { get; set; } = true;

    [ObservableProperty]
    public partial bool IsOthersEnabled { get; set; } = true;

    [ObservableProperty]
    public partial bool IsFilterOverlayOpen { get; set; }

    [ObservableProperty]
    public partial bool IsApplyingFilters { get; set; }

    // Display mode (list/grid)
    [ObservableProperty]
    public partial ResultsViewMode ViewMode { get; set; } = ResultsViewMode.List;

    public bool IsListMode => ViewMode == ResultsViewMode.List;
    public bool IsGridMode => ViewMode == ResultsViewMode.Grid;

    [ObservableProperty]
    public partial int GridColumnSpan { get; set; } = 2;

    public ResultsGridViewModel(
        IContentInfoService contentInfoService,
        ISessionService sessionService,
        IAlertService alertService,
        IResultContentService resultContentService,
        IServiceErrorHandler errorHandler)
    {
        _contentInfoService = contentInfoService;
        _sessionService = sessionService;
        _alertService = alertService;
        _resultContentService = resultContentService;
        _errorHandler = errorHandler;
        Tracer.Log(LogLevel.Debug, LogCategory.Data, LogCtx, "Initialized");
    }

    /// <summary>Resets paging and loads the first page of results.</summary>
    public async Task InitializeAsync()
    {
        _currentSkip = 0;
        // Bumping here makes any page request still in flight for the previous query get dropped
        // when it returns, instead of landing in the cleared list.
        _pageLoadSequence++;
        HasMoreResults = true;
        VisibleResults.Clear();
        // While this is true LoadMoreAsync ignores calls, so scrolling cannot start a second
        // request with offset 0.
        IsLoadingFiles = true;
        await LoadPageAsync();
        IsLoadingFiles = false;
    }

    [RelayCommand]
    private async Task LoadMoreAsync()
    {
        // Prevents overlapping requests that would read the same _currentSkip and append the same
        // page twice.
        if (IsLoadingMore || IsLoadingFiles || !HasMoreResults)
            return;

        IsLoadingMore = true;
        await LoadPageAsync();
        IsLoadingMore = false;
    }

    private async Task LoadPageAsync()
    {
        try
        {
            var filters = _sessionService.LatestSearchFilters;

            var request = new ContentRequest
            {
                Keyauth = _sessionService.UniqueId,
                Tags = _sessionService.LatestSearchTags,
                Top = PageSize,
                Skip = _currentSkip,
                Categories = BuildCategoriesFilter(),
                NameContains = filters?.NameContains,
                UploadFromUtc = filters?.UploadFromUtc,
                UploadToUtc = filters?.UploadToUtc,
                Extensions = filters?.Extensions,
            };

            // Captured before the await so the check below can tell whether InitializeAsync ran
            // while the request was pending.
            int sequence = _pageLoadSequence;
            var result = await _contentInfoService.GetContentAsync(request);
            // A page of a query that has since been reset (filters applied) is dropped.
            if (sequence != _pageLoadSequence)
                return;
            // When the handler reports that it dealt with a technical error, nothing else is done
            // and HasMoreResults keeps its value.
            if (await _errorHandler.HandleTechnicalErrorAsync(result))
                return;

            // Any other failure ends paging; the snackbar appears only for the first page, so a
            // failed later page just stops further loading.
            if (result.RetCode != ReturnCode.OPERATION_OK || result.Data == null)
            {
                HasMoreResults = false;
                if (_currentSkip == 0)
                    await _alertService.ShowErrorSnackbar(Language.UI_ErrorServerText);
                return;
            }

            foreach (var contentInfo in result.Data)
                VisibleResults.Add(_resultContentService.MapToSearchResultItem(contentInfo));

            _currentSkip += PageSize;
            // A full page may have a successor: 24 items keeps paging on with the next Skip at 24
            // more, while 10 items, or an empty list, turns it off.
            HasMoreResults = result.Data.Count == PageSize;
        }
        catch (Exception ex)
        {
            // Unlike the return-code path, an exception shows the snackbar on any page.
            Tracer.Log(LogLevel.Error, LogCategory.Exception, LogCtx, $"Error loading results page: {ex.Message}");
            HasMoreResults = false;
            await _alertService.ShowErrorSnackbar(Language.UI_ErrorServerText);
        }
    }

    private string? BuildCategoriesFilter()
    {
        // All four on yields null, so no category restriction is sent; otherwise enabled names are
        // space-joined, e.g. Documents and Multimedia give "Document Multimedia".
        if (IsDocumentsEnabled && IsPicturesEnabled && IsMultimediaEnabled && IsOthersEnabled)
            return null;

        var categories = new System.Collections.Generic.List<string>();
        if (IsDocumentsEnabled)
            categories.Add("Document");
        if (IsPicturesEnabled)
            categories.Add("Image");
        if (IsMultimediaEnabled)
            categories.Add("Multimedia");
        if (IsOthersEnabled)
            categories.Add("Others");

        return string.Join(' ', categories);
    }

    /// <summary>
    /// Default behavior is that all filters should always be on. If the user turns off the last
    /// active filter, it is restored to maintain at least one filter enabled.
    /// </summary>
    private void GuardLastActiveToggle(bool newValue, Action revert)
    {
        // Only a switch to off can leave nothing enabled, and the change made by revert itself is
        // skipped here.
        if (_suppressToggleGuard || newValue)
            return;

        // Example: Pictures is the only toggle on and is turned off, so all four are false and
        // revert sets Pictures back to true.
        if (IsDocumentsEnabled || IsPicturesEnabled || IsMultimediaEnabled || IsOthersEnabled)
            return;

        _suppressToggleGuard = true;
        revert();
        _suppressToggleGuard = false;
    }

    /// <summary>
    /// Each handler's revert turns its own toggle back on, so the toggle just switched off is the
    /// one restored.
    /// </summary>
    partial void OnIsDocumentsEnabledChanged(bool value)
        => GuardLastActiveToggle(value, () => IsDocumentsEnabled = true);

    partial void OnIsPicturesEnabledChanged(bool value)
        => GuardLastActiveToggle(value, () => IsPicturesEnabled = true);

    partial void OnIsMultimediaEnabledChanged(bool value)
        => GuardLastActiveToggle(value, () => IsMultimediaEnabled = true);

    partial void OnIsOthersEnabledChanged(bool value)
        => GuardLastActiveToggle(value, () => IsOthersEnabled = true);

    [RelayCommand]
    private void OpenFilterOverlay()
        => IsFilterOverlayOpen = true;

    [RelayCommand]
    private async Task CloseFilterOverlayAsync()
    {
        IsApplyingFilters = true;
        // Waits 50 ms after IsApplyingFilters is set before reloading; the overlay closes only
        // once the reload has finished.
        await Task.Delay(50);
        await InitializeAsync();
        IsApplyingFilters = false;
        IsFilterOverlayOpen = false;
    }

    [RelayCommand]
    private void ToggleViewMode()
        => ViewMode = ViewMode == ResultsViewMode.List ? ResultsViewMode.Grid : ResultsViewMode.List;

    /// <summary>
    /// IsListMode and IsGridMode are computed from ViewMode and raise no notifications of their
    /// own, so both are announced here.
    /// </summary>
    partial void OnViewModeChanged(ResultsViewMode value)
    {
        OnPropertyChanged(nameof(IsListMode));
        OnPropertyChanged(nameof(IsGridMode));
    }

    /// <summary>Resets the ViewModel state as preparation for reuse (<see cref="IResettableViewModel"/>).</summary>
    public void Cleanup()
    {
        // Does not reload; setting the toggles to true never engages the guard, which acts only on
        // a switch to off.
        VisibleResults.Clear();
        _currentSkip = 0;
        HasMoreResults = true;
        IsDocumentsEnabled = true;
        IsPicturesEnabled = true;
        IsMultimediaEnabled = true;
        IsOthersEnabled = true;
        IsFilterOverlayOpen = false;
        IsApplyingFilters = false;
        ViewMode = ResultsViewMode.List;
    }

    [RelayCommand]
    private Task DownloadAsync(SearchResultItem? item)
        => item is null ? Task.CompletedTask : _resultContentService.DownloadAsync(item);

    /// <summary>
    /// The preview, metadata and tag loaders below pass straight through to the result content
    /// service.
    /// </summary>
    public Task<MediaPreviewContent?> LoadPreviewAsync(SearchResultItem item)
        => _resultContentService.LoadPreviewAsync(item);

    public MediaPreviewContent BuildMetadataPreview(SearchResultItem item)
        => _resultContentService.BuildMetadataPreview(item);

    public Task<TagsEditorContent?> LoadTagsPreviewAsync(SearchResultItem item)
        => _resultContentService.LoadTagsPreviewAsync(item);

    /// <summary>Deletes the item and, if the deletion succeeded, removes it from the grid.</summary>
    public async Task<bool> DeleteResultAsync(SearchResultItem item)
    {
        var deleted = await _resultContentService.DeleteContentAsync(item);
        if (deleted)
        {
            // Example: after two pages Skip is 48; one deletion makes it 47, so the next page
            // starts at the item that moved into the removed slot.
            VisibleResults.Remove(item);
            // The server's later results move up by one.
            _currentSkip--;
        }
        // On false the list and offset are untouched, and the caller receives the service's result
        // as is.
        return deleted;
    }
}

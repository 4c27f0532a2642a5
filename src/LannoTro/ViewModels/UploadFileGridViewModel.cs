/*
 * Shows the session's pending upload files and switches them between list and grid layouts. Items
 * stays empty until Initialize runs. The IsListMode and IsGridMode flags are refreshed each time
 * ViewMode changes, and Cleanup returns the view to list mode.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Models;
using ObleVex.Core.Services;

namespace LannoTro.ViewModels;

public partial class UploadFileGridViewModel : ObservableObject, IResettableViewModel
{
    private const string LogCtx = nameof(UploadFileGridViewModel);

    private readonly ISessionService _sessionService;

    [ObservableProperty]
    private ObservableCollection<UploadFileItem> _items = [];

    [ObservableProperty]
    private UploadFilesViewMode _viewMode = UploadFilesViewMode.List;

    [ObservableProperty]
    private int _gridColumnSpan = 2;

    /// <summary>
    /// The two flags are computed from ViewMode, so they need explicit change notices here or bound
    /// views would keep stale values.
    /// </summary>
    partial void OnViewModeChanged(UploadFilesViewMode value)
    {
        OnPropertyChanged(nameof(IsListMode));
        OnPropertyChanged(nameof(IsGridMode));
    }

    public bool IsListMode => ViewMode == UploadFilesViewMode.List;
    public bool IsGridMode => ViewMode == UploadFilesViewMode.Grid;

    public UploadFileGridViewModel(ISessionService sessionService)
    {
        _sessionService = sessionService;

        Tracer.Log(LogLevel.Debug, LogCategory.UI, LogCtx, "Initialized");
    }

    public void Initialize()
        => Items = _sessionService.PendingUploadFiles ?? [];

    [RelayCommand]
    private void ToggleViewMode()
        => ViewMode = ViewMode == UploadFilesViewMode.List
            ? UploadFilesViewMode.Grid
            : UploadFilesViewMode.List;

    public void RemoveFile(UploadFileItem item)
    {
        // A file that is still uploading stays in the list.
        if (item.IsUploading) return;
        item.CancelUpload();
        Items.Remove(item);
    }

    public void CancelUpload(UploadFileItem item)
        => item.CancelUpload();

    /// <summary>
    /// Only the view mode resets; Items stays as it is until the next Initialize.
    /// </summary>
    public void Cleanup()
        => ViewMode = UploadFilesViewMode.List;
}

using CommunityToolkit.Mvvm.ComponentModel;

namespace LannoTro.ViewModels.Components;

/// <summary>
/// ViewModel for the network line chart card (upload + download per time window).
/// </summary>
public partial class LineChartCardViewModel : ObservableObject
{
    public ObleVex.Core.Graphics.Drawables.LineChartDrawable Drawable { get; } = new();

    [ObservableProperty]
    private string uploadLabel = string.Empty;

    [ObservableProperty]
    private string downloadLabel = string.Empty;

    [ObservableProperty]
    private string uploadColorHex = string.Empty;

    [ObservableProperty]
    private string downloadColorHex = string.Empty;

    /// <summary>
    /// Fires whenever the drawable's entries change, so the host page can invalidate its GraphicsView.
    /// </summary>
    public event EventHandler? EntriesChanged;

    public void SetEntries(List<(string Label, float Upload, float Download)> entries)
    {
        // The list is kept by reference. Changing it afterwards alters the chart without raising
        // EntriesChanged.
        Drawable.Entries = entries;
        // Raised after the drawable is updated, so handlers see the new entries.
        EntriesChanged?.Invoke(this, EventArgs.Empty);
    }
}

/*
 * Keeps a line chart card redrawn and themed: each binding-context change moves the
 * entries-changed subscription, which invalidates the chart, to the new view model, and while a
 * handler is attached, a theme tracker writes dark or light series colors to the drawable and
 * mirrors them on the view model.
 */
using LannoTro.Helpers;
using LannoTro.ViewModels.Components;

namespace LannoTro.Controls;

public partial class LineChartCardView : ContentView
{
    private ThemeSync? _themeSync;
    private LineChartCardViewModel? _viewModel;

    public LineChartCardView()
    {
        InitializeComponent();
        BindingContextChanged += (_, _) =>
        {
            // Unsubscribe from the previous view model first, so a replaced context no longer
            // redraws this chart.
            if (_viewModel != null)
            {
                _viewModel.EntriesChanged -= OnEntriesChanged;
            }

            _viewModel = BindingContext as LineChartCardViewModel;
            if (_viewModel != null)
            {
                _viewModel.EntriesChanged += OnEntriesChanged;
            }
        };
    }

    private void OnEntriesChanged(object? sender, EventArgs e) => LineChart.Invalidate();

    protected override void OnHandlerChanged()
    {
        base.OnHandlerChanged();

        if (Handler != null)
        {
            // ??= keeps one tracker while attached, so repeated handler changes don't stack
            // callbacks.
            _themeSync ??= ThemeSync.Track(LineChart, isDark =>
            {
                if (_viewModel == null)
                {
                    return;
                }

                _viewModel.Drawable.IsDarkTheme = isDark;
                _viewModel.Drawable.UploadColor = isDark ? "#E65100" : "#EF6C00";
                _viewModel.Drawable.DownloadColor = isDark ? "#0288D1" : "#0277BD";
                _viewModel.UploadColorHex = _viewModel.Drawable.UploadColor;
                _viewModel.DownloadColorHex = _viewModel.Drawable.DownloadColor;
            });
        }
        else
        {
            // Clearing the field lets a later reattach create a fresh tracker.
            _themeSync?.Dispose();
            _themeSync = null;
        }
    }
}

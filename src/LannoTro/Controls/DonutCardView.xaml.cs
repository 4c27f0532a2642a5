/*
 * Keeps a donut chart redrawn and themed in step with its bound view model. Binding-context
 * changes move the Items change subscription to the new model, and a theme tracker lives only
 * while a platform handler is attached.
 */
using System.Collections.Specialized;
using LannoTro.Helpers;
using LannoTro.ViewModels.Components;

namespace LannoTro.Controls;

public partial class DonutCardView : ContentView
{
    ThemeSync? _themeSync;
    DonutCardViewModel? _viewModel;

    public DonutCardView()
    {
        InitializeComponent();
        BindingContextChanged += (_, _) =>
        {
            // Detach from the previous model first so a replaced model stops triggering redraws.
            if (_viewModel != null)
            {
                _viewModel.Items.CollectionChanged -= OnItemsCollectionChanged;
            }
            _viewModel = BindingContext as DonutCardViewModel;
            if (_viewModel != null)
            {
                _viewModel.Items.CollectionChanged += OnItemsCollectionChanged;
            }
        };
    }

    private void OnItemsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        DonutChart.Invalidate();
    }

    protected override void OnHandlerChanged()
    {
        base.OnHandlerChanged();
        if (Handler != null)
        {
            // ??= keeps a single tracker if the handler changes again while one exists.
            _themeSync ??= ThemeSync.Track(DonutChart, isDark =>
            {
                if (_viewModel != null)
                {
                    _viewModel.Drawable.IsDarkTheme = isDark;
                }
            });
        }
        else
        {
            // Clearing the field lets a later attach create a fresh tracker.
            _themeSync?.Dispose();
            _themeSync = null;
        }
    }
}

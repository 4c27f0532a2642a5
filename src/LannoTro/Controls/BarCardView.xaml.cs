/*
 * Redraws StorageBar whenever the bound BarCardViewModel's Items collection changes, and keeps the
 * view model's Drawable.IsDarkTheme updated through a ThemeSync tracker while a handler is
 * attached.
 */
using System.Collections.Specialized;
using LannoTro.Helpers;
using LannoTro.ViewModels.Components;

namespace LannoTro.Controls;

public partial class BarCardView : ContentView
{
    private ThemeSync? _themeSync;
    private BarCardViewModel? _viewModel;

    public BarCardView()
    {
        InitializeComponent();

        // Unhooking the previous view model first stops an old Items collection from still
        // invalidating this view; a non-BarCardViewModel context leaves no subscription.
        BindingContextChanged += (_, _) =>
        {
            if (_viewModel is not null)
                _viewModel.Items.CollectionChanged -= OnItemsCollectionChanged;

            _viewModel = BindingContext as BarCardViewModel;

            if (_viewModel is not null)
                _viewModel.Items.CollectionChanged += OnItemsCollectionChanged;
        };
    }
    
    private void OnItemsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        StorageBar.Invalidate();
    }

    protected override void OnHandlerChanged()
    {
        base.OnHandlerChanged();
        if (Handler is not null)
        {
            // The ??= keeps a single tracker across handler swaps.
            _themeSync ??= ThemeSync.Track(StorageBar, isDark =>
            {
                if (_viewModel is not null)
                    _viewModel.Drawable.IsDarkTheme = isDark;
            });
        }
        else
        {
            // Clearing the field after disposing lets a later attach create a fresh tracker.
            _themeSync?.Dispose();
            _themeSync = null;
        }
    }
}

/*
 * Pulses a skeleton placeholder's opacity while the page is visible and starts the view model's
 * loading on each appearance. OnAppearing creates a fresh cancellation source and starts the
 * animation loop without awaiting it; OnDisappearing cancels and discards that source, which ends
 * the loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using LannoTro.Controls;
using LannoTro.ViewModels;

namespace LannoTro.Views;

public partial class AlertsView : AppContentPage
{
    private readonly AlertsViewModel _viewModel;
    private CancellationTokenSource? _skeletonAnimationCts;

    public AlertsView(AlertsViewModel viewModel)
        : base(true, "Alerts")
    {
        // The binding context is set before InitializeComponent, so the XAML bindings resolve
        // against the view model from the start.
        BindingContext = _viewModel = viewModel;
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Avvia animazione skeleton
        _skeletonAnimationCts = new CancellationTokenSource();
        _ = RunSkeletonAnimationAsync(_skeletonAnimationCts.Token);

        _viewModel.InitializeAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        // Ferma animazione skeleton
        _skeletonAnimationCts?.Cancel();
        _skeletonAnimationCts?.Dispose();
        // Clearing the field lets a repeated OnDisappearing pass through the null checks
        // harmlessly.
        _skeletonAnimationCts = null;
    }

    /// <summary>
    /// Anima la visibilità dello skeleton container con un pulsing (fade in/out).
    /// </summary>
    private async Task RunSkeletonAnimationAsync(CancellationToken token)
    {
        try
        {
            while (!token.IsCancellationRequested)
            {
                // A visible cycle takes 1600 ms: down to 0.3 and back to 1.0. The token is checked
                // only after both fades, so a cancelled loop still finishes its current cycle.
                if (SkeletonContainer.IsVisible)
                {
                    await SkeletonContainer.FadeToAsync(0.3, 800, Easing.SinIn);
                    await SkeletonContainer.FadeToAsync(1.0, 800, Easing.SinOut);
                }
                else
                {
                    // Reset opacity quando nascosto
                    SkeletonContainer.Opacity = 1.0;
                    // While hidden, the loop polls every 500 ms. Cancelling during this delay
                    // throws TaskCanceledException, which the catch below handles.
                    await Task.Delay(500, token);
                }
            }
        }
        catch (TaskCanceledException)
        {
            // Animazione fermata, comportamento atteso
        }
    }
}

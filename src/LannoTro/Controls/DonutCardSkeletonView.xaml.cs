/*
 * Pulses a skeleton placeholder's opacity while the view has a platform handler. Getting a handler
 * starts a delayed fade loop on the main thread. Losing it cancels that start and restores full
 * opacity. A shared cancellation source lets a stale start drop out.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace LannoTro.Controls;

public partial class DonutCardSkeletonView : ContentView
{
    /// <summary>
    /// Replaced on each start and cleared on stop; its token tells a pending start to give up.
    /// </summary>
    CancellationTokenSource _animationCts;

    public DonutCardSkeletonView()
    {
        InitializeComponent();
    }

    protected override void OnHandlerChanged()
    {
        base.OnHandlerChanged();

        if (Handler != null)
        {
            StartAnimation();
        }
        else
        {
            StopAnimation();
        }
    }

    void StartAnimation()
    {
        _animationCts?.Cancel();
        _animationCts = new CancellationTokenSource();
        var token = _animationCts.Token;

        _ = Task.Run(async () =>
        {
            await Task.Delay(250);

            if (token.IsCancellationRequested)
                return;

            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Checked again because a stop can run after this call is queued but before it
                // executes.
                if (token.IsCancellationRequested)
                    return;

                var animation = new Animation(
                    v => SkeletonRoot.Opacity = v,
                    1,
                    0.3,
                    Easing.SinInOut
                );

                // Fades from 1 to 0.3 over 600 ms in 16 ms steps, and the repeat callback
                // returning true restarts it until it is aborted by name.
                animation.Commit(
                    this,
                    "SkeletonFade",
                    16,
                    600,
                    null,
                    (v, c) => { },
                    () => true
                );
            });

        }, token);
    }

    void StopAnimation()
    {
        _animationCts?.Cancel();
        _animationCts?.Dispose();
        _animationCts = null;

        MainThread.BeginInvokeOnMainThread(() =>
        {
            this.AbortAnimation("SkeletonFade");
            // Restored because aborting leaves the opacity wherever the fade stopped.
            SkeletonRoot.Opacity = 1;
        });
    }
}

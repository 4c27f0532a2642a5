/*
 * Pulses a loading placeholder's opacity while the view has a platform handler, and stops and
 * resets it once the handler is removed. A cancellation source shared by start and stop lets a
 * detach cancel a fade still waiting to begin.
 */
namespace LannoTro.Controls;

public partial class BarCardSkeletonView : ContentView
{
    CancellationTokenSource? _animationCts;

    public BarCardSkeletonView()
    {
        InitializeComponent();
    }

    protected override void OnHandlerChanged()
    {
        base.OnHandlerChanged();
        if (Handler is not null)
            StartAnimation();
        else
            StopAnimation();
    }

    private void StartAnimation()
    {
        // Cancels any earlier pending start, so only the latest attachment schedules a fade.
        _animationCts?.Cancel();
        _animationCts = new CancellationTokenSource();
        var token = _animationCts.Token;

        Task.Run(async () =>
        {
            await Task.Delay(250);
            if (token.IsCancellationRequested) return;

            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Checked again here because a stop can run between the delay and this dispatch.
                if (token.IsCancellationRequested) return;

                // Fades from full opacity to 0.3 over 600 ms, and because repeat returns true it
                // loops until aborted by name.
                var animation = new Animation(v => SkeletonRoot.Opacity = v, 1.0, 0.3, Easing.SinInOut);

                animation.Commit(
                    owner: this,
                    name: "SkeletonFade",
                    rate: 16,
                    length: 600,
                    easing: null,
                    finished: (v, c) => { },
                    repeat: () => true);
            });
        }, token);
    }

    private void StopAnimation()
    {
        _animationCts?.Cancel();
        _animationCts?.Dispose();
        _animationCts = null;

        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Must use the same name passed to Commit, or the loop keeps running.
            this.AbortAnimation("SkeletonFade");
            SkeletonRoot.Opacity = 1.0;
        });
    }
}

/*
 * Pulses the skeleton's opacity while the view has a platform handler, as a loading placeholder.
 * Gaining a handler starts a delayed, looping fade; losing it cancels any pending start and
 * restores full opacity on the main thread.
 */
namespace LannoTro.Controls;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class LineChartCardSkeletonView : ContentView
{
    /// <summary>
    /// Cancels a queued fade start; replaced on each start and disposed on stop.
    /// </summary>
    private CancellationTokenSource? _animationCts;

    public LineChartCardSkeletonView()
    {
        InitializeComponent();
    }

    protected override void OnHandlerChanged()
    {
        base.OnHandlerChanged();
        if (Handler is not null)
        {
            StartAnimation();
        }
        else
        {
            StopAnimation();
        }
    }

    private void StartAnimation()
    {
        // Cancels an earlier pending start so only the latest can commit.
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
                // Checked again because a stop can arrive between the delay and this dispatch.
                if (token.IsCancellationRequested)
                    return;

                var animation = new Animation(v => SkeletonRoot.Opacity = v, 1.0, 0.3, Easing.SinInOut);
                // Fades 1.0 to 0.3 over 600 ms; repeat returning true loops it until aborted by
                // this name.
                animation.Commit(this, "SkeletonFade", length: 600, finished: (_, _) => { }, repeat: () => true);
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
            // Must match the name used in Commit.
            this.AbortAnimation("SkeletonFade");
            SkeletonRoot.Opacity = 1;
        });
    }
}

// Stand-in for Microsoft.Maui.Controls animations: Animation, the Animate/AbortAnimation
// extensions on IAnimatable, and the view animations (FadeTo, ScaleTo, TranslateTo, RotateTo and their *Async names).
// Nothing is drawn, but an animation steps its values every `rate` ms and finishes after its length, never at once.
using System.Diagnostics;

namespace Microsoft.Maui.Controls
{
    public partial interface IAnimatable { }

    public partial class VisualElement : IAnimatable { }

    public partial class Animation
    {
        readonly Action<double> _step;
        readonly double _start, _end;
        readonly Easing _easing;
        readonly Action _finished;

        public Animation(Action<double> callback, double start = 0.0, double end = 1.0, Easing easing = null, Action finished = null)
        {
            _step = callback; _start = start; _end = end; _easing = easing ?? Easing.Linear; _finished = finished;
        }

        /// <summary>Sets the value for a point (0..1) of the animation.</summary>
        void Step(double progress) => _step?.Invoke(_start + (_end - _start) * _easing.Ease(progress));

        public void Commit(IAnimatable owner, string name, uint rate = 16, uint length = 250, Easing easing = null,
            Action<double, bool> finished = null, Func<bool> repeat = null)
        {
            var outer = easing ?? Easing.Linear;
            // The steps run from a Task.Delay loop rather than the platform's animation ticker, so
            // after the first delay they may arrive off the UI thread.
            _ = AnimationRunner.Run(owner, name, p => Step(outer.Ease(p)), rate, length, repeat, (last, cancelled) =>
            {
                if (!cancelled)
                    _finished?.Invoke();
                finished?.Invoke(last, cancelled);
            });
        }
    }

    /// <summary>Runs named animations per owner: a new one of the same name replaces the running one.</summary>
    internal static class AnimationRunner
    {
        static readonly Dictionary<(IAnimatable, string), CancellationTokenSource> Running = new();

        public static async Task<bool> Run(IAnimatable owner, string name, Action<double> step, uint rate, uint length,
            Func<bool> repeat, Action<double, bool> finished)
        {
            var key = (owner, name);
            var cts = new CancellationTokenSource();
            lock (Running)
            {
                if (Running.TryGetValue(key, out var old))
                    old.Cancel();
                Running[key] = cts;
            }

            bool cancelled = false;
            double progress = 0;
            try
            {
                do
                {
                    var clock = Stopwatch.StartNew();
                    progress = 0;
                    while (clock.ElapsedMilliseconds < length)
                    {
                        progress = (double)clock.ElapsedMilliseconds / length;
                        step(progress);
                        await Task.Delay((int)Math.Max(1, rate), cts.Token);
                    }
                    progress = 1;
                    step(progress);
                    if (length == 0)
                        await Task.Yield();
                }
                while (repeat?.Invoke() == true && !cts.IsCancellationRequested);
            }
            catch (OperationCanceledException)
            {
                cancelled = true;
            }
            finally
            {
                lock (Running)
                    if (Running.TryGetValue(key, out var current) && current == cts)
                        Running.Remove(key);
            }
            finished?.Invoke(progress, cancelled);
            return cancelled;
        }

        public static bool Abort(IAnimatable owner, string name)
        {
            lock (Running)
            {
                if (!Running.Remove((owner, name), out var cts))
                    return false;
                cts.Cancel();
                return true;
            }
        }

        public static void AbortAll(IAnimatable owner)
        {
            lock (Running)
                foreach (var key in Running.Keys.Where(k => k.Item1 == owner).ToList())
                {
                    Running[key].Cancel();
                    Running.Remove(key);
                }
        }
    }

    public static partial class AnimationExtensions
    {
        public static void Animate(this IAnimatable self, string name, Action<double> callback, double start, double end,
            uint rate = 16, uint length = 250, Easing easing = null, Action<double, bool> finished = null, Func<bool> repeat = null)
            => new Animation(callback, start, end, easing).Commit(self, name, rate, length, null, finished, repeat);

        public static bool AbortAnimation(this IAnimatable self, string handle) => AnimationRunner.Abort(self, handle);
    }

    /// <summary>The view animations: each moves its property to the target over its length; the task says whether it was cancelled.</summary>
    public static partial class ViewExtensions
    {
        static Task<bool> AnimateTo(VisualElement view, string name, double from, double to, Action<double> set, uint length, Easing easing)
            => AnimationRunner.Run(view, name, p => set(from + (to - from) * (easing ?? Easing.Linear).Ease(p)), 16, length, null, null);

        public static Task<bool> FadeToAsync(this VisualElement view, double opacity, uint length = 250, Easing easing = null)
            => AnimateTo(view, nameof(FadeTo), view.Opacity, opacity, v => view.Opacity = v, length, easing);

        public static Task<bool> ScaleToAsync(this VisualElement view, double scale, uint length = 250, Easing easing = null)
            => AnimateTo(view, nameof(ScaleTo), view.Scale, scale, v => view.Scale = v, length, easing);

        public static Task<bool> RotateToAsync(this VisualElement view, double rotation, uint length = 250, Easing easing = null)
            => AnimateTo(view, nameof(RotateTo), view.Rotation, rotation, v => view.Rotation = v, length, easing);

        public static async Task<bool> TranslateToAsync(this VisualElement view, double x, double y, uint length = 250, Easing easing = null)
        {
            var fromX = view.TranslationX;
            var fromY = view.TranslationY;
            var e = easing ?? Easing.Linear;
            return await AnimationRunner.Run(view, nameof(TranslateTo), p =>
            {
                view.TranslationX = fromX + (x - fromX) * e.Ease(p);
                view.TranslationY = fromY + (y - fromY) * e.Ease(p);
            }, 16, length, null, null);
        }

        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null) => view.FadeToAsync(opacity, length, easing);
        public static Task<bool> ScaleTo(this VisualElement view, double scale, uint length = 250, Easing easing = null) => view.ScaleToAsync(scale, length, easing);
        public static Task<bool> RotateTo(this VisualElement view, double rotation, uint length = 250, Easing easing = null) => view.RotateToAsync(rotation, length, easing);
        public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null) => view.TranslateToAsync(x, y, length, easing);

        /// <summary>
        /// Aborts every animation running on the view, including ones started through Animate under
        /// other names. MAUI cancels only its own view animations, such as fade, scale, translate
        /// and rotate.
        /// </summary>
        public static void CancelAnimations(this VisualElement view) => AnimationRunner.AbortAll(view);
    }
}

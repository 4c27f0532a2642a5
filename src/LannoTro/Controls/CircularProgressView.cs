/*
 * Draws a circular progress ring by holding one CircularProgressDrawable and pushing the bindable
 * Progress value into it before requesting a redraw. The property-changed callback, parent
 * attachment and binding-context change all route through SyncProgress. SyncProgress sets the
 * drawable's value and invalidates on the main thread, marshalling there when called from another
 * thread.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.ApplicationModel; // Required for MainThread
using ObleVex.Core.Graphics.Extensions;
using ObleVex.Core.Helpers.Logging; // Required for Tracer
using ObleVex.Core.Enumerations; // Required for LogLevel and LogCategory

namespace LannoTro.Controls
{
    public class CircularProgressView : GraphicsView
    {
        private const string LogCtx = "CircularProgressView";

        // 1. Bindable Progress with callback
        public static readonly BindableProperty ProgressProperty =
            BindableProperty.Create(nameof(Progress), typeof(double), typeof(CircularProgressView), 0.0,
                BindingMode.OneWay, propertyChanged: (bindable, oldVal, newVal) => {
                    // BindableProperty raises this callback only when the value actually changes,
                    // so a Progress left at its default 0.0 never arrives here; the attach and
                    // context hooks cover that case.
                    if (bindable is CircularProgressView view)
                    {
                        // Use the centralized sync method
                        view.SyncProgress((double)newVal);
                    }
                });

        public double Progress
        {
            get => (double)GetValue(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }

        // Reference the library class
        private readonly CircularProgressDrawable _drawable;

        public CircularProgressView()
        {
            _drawable = new CircularProgressDrawable();
            // The same readonly instance is drawn for the view's whole life, so mutating its
            // Progress in SyncProgress changes what the next Invalidate paints.
            this.Drawable = _drawable;
        }

        // 2. Centralized Sync Logic
        private void SyncProgress(double val)
        {
            try
            {
                if (_drawable != null)
                {
                    _drawable.Progress = val;

                    // Invalidate directly on the UI thread, otherwise marshal it there
                    if (MainThread.IsMainThread)
                    {
                        this.Invalidate();
                    }
                    else
                    {
                        // This only queues the redraw, so it happens after SyncProgress has
                        // already returned.
                        MainThread.BeginInvokeOnMainThread(() => this.Invalidate());
                    }
                }
            }
            catch (Exception ex)
            {
                // Route through internal Tracer
                Tracer.Log(LogLevel.Error, LogCategory.UI, LogCtx, $"SyncProgress Fault: {ex.Message}");
            }
        }

        // 3. Handle initial attachment
        protected override void OnParentSet()
        {
            base.OnParentSet();
            // OnParentSet also fires on removal, when Parent is null, and there is then nothing to
            // redraw.
            if (Parent != null)
            {
                Tracer.Log(LogLevel.Debug, LogCategory.UI, LogCtx, "View attached to Parent. Initializing sync.");
                SyncProgress(this.Progress);
            }
        }

        // 4. Handle Binding Context changes
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Resyncs even when the new context leaves Progress unchanged and so raised no
            // property-changed callback.
            SyncProgress(this.Progress);
        }
    }
}

/*
 * A Windows editor handler that keeps the stock property mapping but, once connected, queues
 * styling onto the TextBox's dispatcher. That styling removes the border and background, sets
 * transparent brushes for the focus and pointer-over resource keys, and turns on vertical
 * scrolling. Success is logged at DEBUG; any exception is logged at ERROR and not rethrown.
 * Disconnection is logged before the base teardown runs.
 */
using Microsoft.Maui.Controls;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;

namespace LannoTro.Controls
{
    public class BorderlessEditorHandler : Microsoft.Maui.Handlers.EditorHandler
    {
        private const string LogCtx = "BorderlessEditorHandler_Win";

        /// <summary>
        /// This mapper hides the base static Mapper and is built on top of EditorHandler.Mapper, so
        /// every stock editor property still maps. The constructor passes it to the base class.
        /// </summary>
        public static new IPropertyMapper<Editor, Microsoft.Maui.Handlers.EditorHandler> Mapper =
            new PropertyMapper<Editor, Microsoft.Maui.Handlers.EditorHandler>(Microsoft.Maui.Handlers.EditorHandler.Mapper);

        public BorderlessEditorHandler() : base(Mapper)
        {
        }

        protected override void ConnectHandler(Microsoft.UI.Xaml.Controls.TextBox platformView)
        {
            base.ConnectHandler(platformView);

            // Ensure the UI changes are applied after the control is ready
            platformView.DispatcherQueue.TryEnqueue(() =>
            {
                // Any exception in the queued callback is caught and logged, so a styling failure
                // leaves the editor with its default look instead of escaping on the dispatcher
                // thread.
                try
                {
                    var transparentColor = Microsoft.UI.Colors.Transparent;

                    platformView.BorderThickness = new Microsoft.UI.Xaml.Thickness(0);
                    // One brush instance is shared by Background and all five resource overrides
                    // below.
                    var transparentBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(transparentColor);
                    platformView.Background = transparentBrush;

                    // Target the specific brushes WinUI checks during state changes
                    platformView.Resources["TextControlBorderBrushFocused"] = transparentBrush;
                    platformView.Resources["TextControlBorderBrushPointerOver"] = transparentBrush;
                    platformView.Resources["TextControlBackgroundFocused"] = transparentBrush;
                    platformView.Resources["TextControlBackgroundPointerOver"] = transparentBrush;
                    platformView.Resources["TextControlBorderBrushFocusedBottom"] = transparentBrush;

                    // Both scroll settings are attached ScrollViewer properties set directly on
                    // the TextBox, which keeps the vertical scroll bar visible and enables
                    // vertical scrolling.
                    Microsoft.UI.Xaml.Controls.ScrollViewer.SetVerticalScrollBarVisibility(platformView, Microsoft.UI.Xaml.Controls.ScrollBarVisibility.Visible);
                    Microsoft.UI.Xaml.Controls.ScrollViewer.SetVerticalScrollMode(platformView, Microsoft.UI.Xaml.Controls.ScrollMode.Enabled);

                    Tracer.Log(LogLevel.DEBUG, LogCategory.UI, LogCtx, "WinUI Theme Resources overridden: Editor is now fully borderless");
                }
                catch (Exception ex)
                {
                    Tracer.Log(LogLevel.ERROR, LogCategory.UI, LogCtx, $"Failed to apply WinUI customization: {ex.Message}");
                }
            });
        }

        protected override void DisconnectHandler(Microsoft.UI.Xaml.Controls.TextBox platformView)
        {
            Tracer.Log(LogLevel.DEBUG, LogCategory.UI, LogCtx, "Windows Handler Disconnected");
            base.DisconnectHandler(platformView);
        }
    }
}

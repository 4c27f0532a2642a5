/*
 * Windows handler for MAUI Entry that makes the native WinUI TextBox borderless. After the stock
 * handler connects, it queues a callback on the view's dispatcher. That callback clears the
 * border, padding and background, then maps the focused and pointer-over resource keys to one
 * transparent brush. Any exception during styling is logged and swallowed, and disconnecting only
 * logs.
 */
using Microsoft.Maui.Handlers;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;


namespace LannoTro.Controls;

public class BorderlessEntryHandler : EntryHandler
{
    private const string LogCtx = "BorderlessEntryHandler_Win";

    /// <summary>
    /// Built as a copy of EntryHandler.Mapper and hiding the base field, so mappings added here
    /// affect only this handler.
    /// </summary>
    public static new IPropertyMapper<Entry, EntryHandler> Mapper = new PropertyMapper<Entry, EntryHandler>(EntryHandler.Mapper);

    public BorderlessEntryHandler() : base(Mapper)
    {
    }

    private static void Log(LogLevel level, string message) => Tracer.Log(level, LogCategory.UI, LogCtx, message);

    protected override void ConnectHandler(Microsoft.UI.Xaml.Controls.TextBox platformView)
    {
        Log(LogLevel.Debug, "ConnectHandler START");
        // The base connection runs first, so the stock wiring exists before styling is queued.
        base.ConnectHandler(platformView);

        // Styling runs later on the UI thread, so the END log below prints before it. The bool
        // result of TryEnqueue is not checked, so a failed enqueue skips styling without any log.
        platformView.DispatcherQueue.TryEnqueue(() =>
        {
            try
            {
                Log(LogLevel.Debug, "Applying borderless style via DispatcherQueue");

                // 1. Quitar bordes físicos y relleno
                platformView.BorderThickness = new Microsoft.UI.Xaml.Thickness(0);
                platformView.BorderBrush = null;
                platformView.Padding = new Microsoft.UI.Xaml.Thickness(0);

                // 2. Fondo transparente por defecto
                var transparentBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.Maui.Platform.ColorExtensions.ToWindowsColor(Colors.Transparent));
                platformView.Background = transparentBrush;

                // 3. Sobrescribir recursos estáticos y dinámicos de WinUI 3
                platformView.Resources["TextControlBorderBrushFocused"] = transparentBrush;
                platformView.Resources["TextControlBackgroundFocused"] = transparentBrush; // IMPORTANTE
                platformView.Resources["TextControlBorderBrushPointerOver"] = transparentBrush;
                platformView.Resources["TextControlBackgroundPointerOver"] = transparentBrush; // IMPORTANTE
                platformView.Resources["TextControlBorderBrushFocusedBottom"] = transparentBrush;
                platformView.Resources["TextControlUnderlineHeight"] = 0;

                Log(LogLevel.Debug, "Borderless style applied successfully");
            }
            catch (Exception ex)
            {
                // Only the message is logged, and nothing is rethrown into the dispatcher.
                Log(LogLevel.Error, $"Critical Error applying WinUI styles: {ex.Message}");
            }
        });
        Log(LogLevel.Debug, "ConnectHandler END");
    }

    protected override void DisconnectHandler(Microsoft.UI.Xaml.Controls.TextBox platformView)
    {
        // Nothing here reverts the resource overrides.
        Log(LogLevel.Debug, "Windows Handler Disconnected");
        base.DisconnectHandler(platformView);
    }
}

/*
 * Windows handler for MAUI Picker that makes the native WinUI ComboBox borderless. After the stock
 * handler connects, a dispatcher callback zeroes the border thickness and sets a transparent
 * background. It then maps the pointer-over, focused and pressed background and border keys to
 * that brush. Unlike the Entry handler, it leaves BorderBrush and Padding unchanged. Styling
 * errors are logged and swallowed.
 */
using Microsoft.Maui.Handlers;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;


namespace LannoTro.Controls;

public class BorderlessPickerHandler : PickerHandler
{
    private const string LogCtx = "BorderlessPickerHandler_Win";

    /// <summary>
    /// Built as a copy of PickerHandler.Mapper and hiding the base static, so added mappings stay
    /// local to this handler.
    /// </summary>
    public static new IPropertyMapper<Picker, PickerHandler> Mapper = new PropertyMapper<Picker, PickerHandler>(PickerHandler.Mapper);

    public BorderlessPickerHandler() : base(Mapper)
    {
    }

    private static void Log(LogLevel level, string message) => Tracer.Log(level, LogCategory.UI, LogCtx, message);

    protected override void ConnectHandler(Microsoft.UI.Xaml.Controls.ComboBox platformView)
    {
        Log(LogLevel.Debug, "ConnectHandler START");
        base.ConnectHandler(platformView);

        // Queued for the UI thread, so the END log prints before this runs. A false TryEnqueue
        // result is not checked.
        platformView.DispatcherQueue.TryEnqueue(() =>
        {
            try
            {
                Log(LogLevel.Debug, "Applying borderless style via DispatcherQueue");

                // 1. Quitar borde físico
                platformView.BorderThickness = new Microsoft.UI.Xaml.Thickness(0);

                // 2. Fondo transparente por defecto
                var transparentBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent);
                platformView.Background = transparentBrush;

                // 3. Ataque de recursos estáticos para COMBOBOX (NO TextControl)
                platformView.Resources["ComboBoxBackgroundPointerOver"] = transparentBrush;
                platformView.Resources["ComboBoxBorderBrushPointerOver"] = transparentBrush;
                
                platformView.Resources["ComboBoxBackgroundFocused"] = transparentBrush;
                platformView.Resources["ComboBoxBorderBrushFocused"] = transparentBrush;
                
                platformView.Resources["ComboBoxBackgroundPressed"] = transparentBrush;
                platformView.Resources["ComboBoxBorderBrushPressed"] = transparentBrush;
                
                platformView.Resources["ComboBoxBorderBrushFocusedBottom"] = transparentBrush;

                Log(LogLevel.Debug, "Borderless style applied successfully");
            }
            catch (Exception ex)
            {
                // Only the message is logged: the stack trace is dropped and nothing is rethrown.
                Log(LogLevel.Error, $"Critical Error applying WinUI styles to ComboBox: {ex.Message}");
            }
        });
        Log(LogLevel.Debug, "ConnectHandler END");
    }

    protected override void DisconnectHandler(Microsoft.UI.Xaml.Controls.ComboBox platformView)
    {
        // Disconnecting leaves the resource overrides in place and only logs.
        Log(LogLevel.Debug, "Windows Picker Handler Disconnected");
        base.DisconnectHandler(platformView);
    }
}

/*
 * Shows themed snackbars for success, warning, error and input-error messages. Each public method
 * passes a fixed set of light/dark resource-key pairs and a default duration to ShowSnackbar.
 * ShowSnackbar resolves the colors through Token, which picks a key from the active app theme. It
 * then switches to the main thread, optionally hides the keyboard through the injected keyboard
 * service, and shows the snackbar.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.Primitives;
using Microsoft.Maui;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Languages;
using ObleVex.Core.Services;

namespace LannoTro.Services;

public class AlertService : IAlertService
{
    private readonly IKeyboardService _keyboardService;
    private readonly string _logContext = "AlertService";

    public AlertService(IKeyboardService keyboardService)
    {
        // Replaces the field's initial value with the runtime type name, so a subclass logs under
        // its own name.
        _logContext = GetType().Name;
        _keyboardService = keyboardService;
        Tracer.Log(LogLevel.Debug, LogCategory.Service, _logContext, "Ctor");
    }

    /// <summary>
    /// Core implementation – all parameters are resource-key strings:
    /// backgroundLightKey / backgroundDarkKey → pick based on AppTheme.
    /// </summary>
    private async Task ShowSnackbar(
        string           message,
        string?          actionText,
        Action?          action,
        int              durationSeconds,
        string          backgroundLightKey,
        string          backgroundDarkKey,
        string          textLightKey,
        string          textDarkKey,
        string          actionLightKey,
        string          actionDarkKey,
        bool             hideKeyboard = true,
        IView?           anchor = null)
    {
        Tracer.Log(LogLevel.Debug, LogCategory.Service, _logContext, $"ShowSnackbar START - Message='{message}'");

        // A null action text becomes the localized close label, so every snackbar built here shows
        // an action button even when no action is given.
        actionText ??= Language.UI_CloseUpperText;

        // Colors are read once, before the main-thread switch, using the theme active at call
        // time.
        var options = new SnackbarOptions
        {
            BackgroundColor      = Token(backgroundLightKey, backgroundDarkKey),
            TextColor            = Token(textLightKey,       textDarkKey),
            ActionButtonTextColor= Token(actionLightKey,     actionDarkKey)
        };

        // Awaiting this makes the returned task finish only after the snackbar's Show task
        // completes.
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            if (hideKeyboard)
                _keyboardService.HideKeyboard();

            var snackbar = Snackbar.Make(
                message,
                action,
                actionText ?? string.Empty,
                TimeSpan.FromSeconds(durationSeconds),
                options,
                anchor: anchor);
            await snackbar.Show();

            Tracer.Log(LogLevel.Debug, LogCategory.Service, _logContext, "ShowSnackbar END - Snackbar displayed");
        });
    }

    /// <summary>
    /// The text and the action button share the same On-color keys. Default durations are 1s here,
    /// 15s for warnings, 30s for errors and 4s for input errors.
    /// </summary>
    public Task ShowSuccessSnackbar(string message, string? actionText = null, Action? action = null, int durationSeconds = 1)
        => ShowSnackbar(message, actionText, action, durationSeconds,
                        "SuccessLight", "SuccessDark",
                        "OnSuccessLight","OnSuccessDark",
                        "OnSuccessLight","OnSuccessDark");

    public Task ShowWarningSnackbar(string message, string? actionText = null, Action? action = null, int durationSeconds = 15)
        => ShowSnackbar(message, actionText, action, durationSeconds,
                        "WarningLight", "WarningDark",
                        "OnWarningLight","OnWarningDark",
                        "OnWarningLight","OnWarningDark");

    public Task ShowErrorSnackbar(string message, string? actionText = null, Action? action = null, int durationSeconds = 30)
        => ShowSnackbar(message, actionText, action, durationSeconds,
                        "DangerLight", "DangerDark",
                        "OnDangerLight","OnDangerDark",
                        "OnDangerLight","OnDangerDark");

    /// <summary>
    /// Leaves the keyboard open so the user can keep correcting input, and anchor lets the caller
    /// place the snackbar against a given view.
    /// </summary>
    public Task ShowInputErrorSnackbar(string message, int durationSeconds = 4, IView? anchor = null)
        => ShowSnackbar(message, null, null, durationSeconds,
                        "DangerLight", "DangerDark",
                        "OnDangerLight","OnDangerDark",
                        "OnDangerLight","OnDangerDark",
                        hideKeyboard: false,
                        anchor: anchor);

    /// <summary>
    /// Looks up <paramref name="lightKey"/> or <paramref name="darkKey"/>
    /// in <see cref="Application.Resources"/> based on the active theme.
    /// </summary>
    private static Color Token(string lightKey, string darkKey)
        => (Color)Application.Current!.Resources[
               Application.Current.RequestedTheme == AppTheme.Dark
                   ? darkKey
                   : lightKey];
}

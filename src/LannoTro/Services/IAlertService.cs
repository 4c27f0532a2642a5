namespace LannoTro.Services;

public interface IAlertService
{
    /// <summary>
    /// Default durations grow with severity: success 1s, warning 15s, error 30s. Actions are
    /// optional.
    /// </summary>
    Task ShowSuccessSnackbar(string message, string? actionText = null, Action? action = null, int durationSeconds = 1);
    Task ShowWarningSnackbar(string message, string? actionText = null, Action? action = null, int durationSeconds = 15);
    Task ShowErrorSnackbar(string message, string? actionText = null, Action? action = null, int durationSeconds = 30);

    /// <summary>
    /// Small composer-anchored snackbar for inline form errors (wrong char, invalid email, etc.).
    /// </summary>
    Task ShowInputErrorSnackbar(string message, int durationSeconds = 4, IView? anchor = null);
}

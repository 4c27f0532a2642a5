/*
 * Shows a recovery code handed over once through the session service, lets the user copy it and
 * mark it as saved, and only then allows moving on to the login route. PrepareOnAppearing must run
 * when the page appears, so that it takes the pending code and clears it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObleVex.Core.Languages;
using ObleVex.Core.Services;
using LannoTro.Services;

namespace LannoTro.ViewModels;

public partial class RecoveryCodeViewModel : ObservableObject
{
    private readonly ISessionService _sessionService;
    private readonly IAlertService _alertService;

    public RecoveryCodeViewModel(ISessionService sessionService, IAlertService alertService)
    {
        _sessionService = sessionService;
        _alertService = alertService;
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasCode))]
    private string code = string.Empty;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ContinueCommand))]
    private bool isSaved;

    public bool HasCode => !string.IsNullOrEmpty(Code);

    public void PrepareOnAppearing()
    {
        var pendingCode = _sessionService.PendingRecoveryCode;

        if (!string.IsNullOrEmpty(pendingCode))
        {
            Code = pendingCode;
            IsSaved = false;
            // Clearing the pending code stops a later appearance from reloading the same code.
            // When the pending value is empty, Code and IsSaved keep their current values.
            _sessionService.PendingRecoveryCode = string.Empty;
        }
    }

    [RelayCommand]
    private async Task Copy()
    {
        if (string.IsNullOrEmpty(Code))
            return;

        await Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default.SetTextAsync(Code);
        await _alertService.ShowSuccessSnackbar(Language.UI_RecoveryCodeCopiedText);
    }

    [RelayCommand]
    private void ToggleSaved() => IsSaved = !IsSaved;

    /// <summary>
    /// Enabled only while IsSaved is true. The attribute on isSaved makes each toggle re-check
    /// this.
    /// </summary>
    [RelayCommand(CanExecute = nameof(IsSaved))]
    private async Task Continue()
    {
        if (Microsoft.Maui.Controls.Shell.Current != null)
            await Microsoft.Maui.Controls.Shell.Current.GoToAsync("//Login");

        // Resetting runs even when no Shell exists, so a later visit without a new pending code
        // shows no code.
        Code = string.Empty;
        IsSaved = false;
    }
}

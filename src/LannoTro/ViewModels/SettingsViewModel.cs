using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ObleVex.Core.Models;
using ObleVex.Core.Services;
using LannoTro.Services;

namespace LannoTro.ViewModels;

public partial class SettingsViewModel : ObservableObject
{
    private const string ThemeOverrideKey = "ThemeOverride";
    private const string SimultaneousFilesTransferKey = "SimultaneousFilesTransfer";
    private const string MirrorForLeftHandKey = "MirrorForLeftHand";

    private readonly IIdleService _idleService;
    private readonly ILocalSettingsStore _settingsStore;
    private readonly UploadSettings _uploadSettings;
    private readonly INavigationChromeService _navigationChrome;

    private readonly LocalizationResourceManager _localization = LocalizationResourceManager.Instance;

    public ObservableCollection<LanguageOption> LanguageOptions { get; } = [];

    public SettingsViewModel(
        IIdleService idleService,
        ILocalSettingsStore settingsStore,
        UploadSettings uploadSettings,
        INavigationChromeService navigationChrome)
    {
        // Assign the services before any property is set, because the generated change handlers
        // use these fields and would otherwise hit null.
        _idleService = idleService;
        _settingsStore = settingsStore;
        _uploadSettings = uploadSettings;
        _navigationChrome = navigationChrome;

        // Integer division truncates, so 90 seconds shows as 1 minute, and the change handler then
        // writes 60 seconds back to the service.
        IdleTimeoutMinutes = _idleService.GetTimeoutSeconds() / 60;

        string savedTheme = _settingsStore.Get<string>(ThemeOverrideKey, string.Empty);
        SelectedTheme = !string.IsNullOrEmpty(savedTheme) && Enum.TryParse(savedTheme, out AppTheme theme)
            ? theme
            : AppTheme.Unspecified;

        // With nothing stored, the value already in the upload settings becomes the default.
        IsSimultaneousFilesTransferEnabled = _settingsStore.Get<bool>(
            SimultaneousFilesTransferKey,
            _uploadSettings.SimultaneousFilesTransfer);

        // Sincroniza el estado en memoria para que el servicio relea el valor resuelto aquí.
        _uploadSettings.SimultaneousFilesTransfer = IsSimultaneousFilesTransferEnabled;

        IsMirroredForLeftHand = _settingsStore.Get<bool>(MirrorForLeftHandKey, false);

        // Called last because setting the selected option applies the culture and raises a layout
        // change on the chrome.
        BuildLanguageOptions();
    }

    [ObservableProperty] private int idleTimeoutMinutes;

    /// <summary>
    /// Se invoca al entrar en la página. Re-lee el timeout desde el servicio por si se cambió
    /// fuera de esta página, y reconstruye la lista de idiomas.
    /// </summary>
    public void RefreshOnAppearing()
    {
        IdleTimeoutMinutes = _idleService.GetTimeoutSeconds() / 60;
        BuildLanguageOptions();
    }

    [ObservableProperty] private AppTheme selectedTheme;

    [RelayCommand]
    private void SetTheme(string themeParam)
    {
        // A parameter that does not parse leaves the current theme unchanged.
        if (Enum.TryParse(themeParam, out AppTheme theme))
        {
            SelectedTheme = theme;
        }
    }

    [ObservableProperty] private LanguageOption? selectedLanguageOption;

    private void BuildLanguageOptions()
    {
        var current = _localization.CurrentCulture;
        var options = new List<LanguageOption>
        {
            new(null, _localization["UI_LanguageSystemText"]),
        };
        options.AddRange(_localization.GetAvailableCultures().Select(c => new LanguageOption(c, c.NativeName)));

        LanguageOptions.Clear();
        foreach (var option in options)
        {
            LanguageOptions.Add(option);
        }

        // Seleccionar por isoLanguageName (no por referencia) para que la selección se mantenga
        // tras reconstruir la lista en RefreshOnAppearing.
        SelectedLanguageOption = LanguageOptions.FirstOrDefault(o =>
            current is null
                ? o.Culture is null
                : o.Culture?.TwoLetterISOLanguageName == current.TwoLetterISOLanguageName);
    }

    [ObservableProperty] private bool isMirroredForLeftHand;

    [RelayCommand]
    private void SetDominantHand(string handParam)
    {
        // Establecer Izquierda implica reflejado; establecer Derecha implica normal.
        IsMirroredForLeftHand = handParam == "Left";
    }

    [ObservableProperty] private bool isSimultaneousFilesTransferEnabled;

    [ObservableProperty] private bool isDebugEnabled;

    partial void OnIdleTimeoutMinutesChanged(int value)
    {
        // Converts minutes to seconds, for example 5 becomes 300.
        _idleService.SetTimeoutSeconds(value * 60);
    }

    partial void OnSelectedThemeChanged(AppTheme value)
    {
        // Unspecified is stored as an empty string, which the constructor reads back as
        // Unspecified.
        _settingsStore.Set(ThemeOverrideKey, value == AppTheme.Unspecified ? string.Empty : value.ToString());
        if (Microsoft.Maui.Controls.Application.Current is { } app)
        {
            app.UserAppTheme = value;
        }
    }

    partial void OnSelectedLanguageOptionChanged(LanguageOption? value)
    {
        if (value is null)
        {
            return;
        }

        _localization.SetCulture(value.Culture);

        // El cambio de idioma se hace sin navegación: se notifica al chrome para que refresque su disposición.
        _navigationChrome.RaiseLayoutPreferencesChanged();
    }

    partial void OnIsMirroredForLeftHandChanged(bool value)
    {
        _settingsStore.Set(MirrorForLeftHandKey, value);

        // Notifica al chrome para que la disposición se refresque en cuanto cambia, sin reiniciar.
        _navigationChrome.RaiseLayoutPreferencesChanged();
    }

    partial void OnIsSimultaneousFilesTransferEnabledChanged(bool value)
    {
        _settingsStore.Set(SimultaneousFilesTransferKey, value);
        _uploadSettings.SimultaneousFilesTransfer = value;
    }
}

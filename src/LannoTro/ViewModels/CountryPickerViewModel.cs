/*
 * Runs a two-step picker. The user chooses a country from Countries, which Shell navigation
 * supplies as a query property, and then a language for that country. SelectCountry calls
 * LoadAndShowLanguages, which finishes at once when exactly one language results. Otherwise it
 * switches the view to a language list and keeps the country in _tempSelectedCountry.
 * SelectLanguage writes the chosen culture onto that kept country, sends it in a
 * CountrySelectedMessage through WeakReferenceMessenger and navigates back. GoBackToCountries
 * returns to the country list.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.Globalization;
using ObleVex.Core.Languages;
using ObleVex.Core.Models;
using ObleVex.Core.Models.Requests;
using ObleVex.Core.Services;
using LannoTro.Core.Messages;
using LannoTro.Services;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using CommunityToolkit.Maui.Core.Extensions;

namespace LannoTro.ViewModels;


[QueryProperty(nameof(Countries), nameof(Countries))]
public partial class CountryPickerViewModel : ObservableObject
{
    private readonly ICountriesInfoService _countriesInfoService;
    private readonly IServiceErrorHandler _errorHandler;

    /// <summary>
    /// Holds the country chosen in step one while the language list is showing, and is null
    /// otherwise. SelectLanguage does nothing while it is null.
    /// </summary>
    private CountrySelection? _tempSelectedCountry;

    [ObservableProperty]
    public partial ObservableCollection<CountrySelection>? Countries { get; set; }

    [ObservableProperty]
    public partial ObservableCollection<CountrySelection>? Languages { get; set; }

    [ObservableProperty]
    public partial bool IsShowingLanguages { get; set; }

    [ObservableProperty]
    public partial string TitleText { get; set; } = Language.UI_CountryCodePickerSelectorText;

    public CountryPickerViewModel(ICountriesInfoService countriesInfoService, IServiceErrorHandler errorHandler)
    {
        _countriesInfoService = countriesInfoService;
        _errorHandler = errorHandler;
    }

    [RelayCommand]
    private async Task SelectCountry(CountrySelection selected)
    {
        // Ignores a null selection or one whose Id is zero or negative.
        if (selected == null || selected.Id <= 0) return;

        await LoadAndShowLanguages(selected);
    }

    [RelayCommand]
    private async Task SelectLanguage(CountrySelection selectedLang)
    {
        if (selectedLang == null || _tempSelectedCountry == null) return;

        // The comparison must run before the overwrite below, because after it the two culture
        // codes always match.
        bool selectingBaseLanguage = selectedLang.CultureCode == _tempSelectedCountry.CultureCode;

        _tempSelectedCountry.CultureCode = selectedLang.CultureCode;
        _tempSelectedCountry.CultureName = selectedLang.CultureName;

        // Picking the country's own culture clears the Selected_Language_* fields. Picking any
        // other language fills them from the chosen entry.
        if (selectingBaseLanguage)
        {
            _tempSelectedCountry.CultureName = selectedLang.CultureName;
            _tempSelectedCountry.Selected_Language_FlagLink = null;
            _tempSelectedCountry.Selected_Language_CultureCode = null;
            _tempSelectedCountry.Selected_Language_CultureName = null;
            _tempSelectedCountry.Selected_Language_Id = null;
        }
        else
        {
            _tempSelectedCountry.Selected_Language_FlagLink = selectedLang.FlagLink;
            _tempSelectedCountry.Selected_Language_CultureCode = selectedLang.CultureCode;
            _tempSelectedCountry.Selected_Language_CultureName = selectedLang.CultureName;
            _tempSelectedCountry.Selected_Language_Id = selectedLang.Id;
        }

        await ConfirmAndGoBack(_tempSelectedCountry);
    }

    [RelayCommand]
    private void GoBackToCountries()
    {
        IsShowingLanguages = false;
        TitleText = Language.UI_CountryCodePickerSelectorText;
        Languages = null;
        // Clearing the kept country turns later SelectLanguage calls into no-ops until a country
        // is chosen again.
        _tempSelectedCountry = null; 
    }

    [RelayCommand]
    private async Task Cancel()
    {
        if (Shell.Current != null)
        {
            // Navigates back one level without sending any selection message.
            await Shell.Current.GoToAsync("..");
        }
    }
    private async Task LoadAndShowLanguages(CountrySelection country)
    {
        // Fetch all available languages for this country
        CountriesRequest countryRequest = new() { Keyauth = "00000000-0000-0000-0000-000000000000", CountryName = country.CountryName };

        var serviceResult = await _countriesInfoService.GetCountryLanguagesAsync(countryRequest);
        // On a technical error the method returns and the country list stays on screen.
        if (await _errorHandler.HandleTechnicalErrorAsync(serviceResult)) { return; }

        // If the service returns no data, the language list starts empty.
        List<CountrySelection> languages = serviceResult.Data?.Select(CountrySelection.FromCountry).ToList() ?? new List<CountrySelection>();

        // Get base language based on the device culture
        string deviceCulture = CultureInfo.CurrentUICulture.Name;
        CountriesRequest baseLanguageRequest = new() { Keyauth = "00000000-0000-0000-0000-000000000000", CultureCode = deviceCulture };

        serviceResult = await _countriesInfoService.GetCountryBaseCultureInfoAsync(baseLanguageRequest);
        if (await _errorHandler.HandleTechnicalErrorAsync(serviceResult)) { return; }

        List<CountrySelection?>? resultBaseLang = serviceResult.Data?.Select(CountrySelection.FromCountry).ToList();
        CountrySelection? baseLanguage = resultBaseLang?.FirstOrDefault();

        // Appends a device-culture entry only when a base language came back and no listed
        // language already has the device culture. That entry has PrefixCode set to the culture
        // name and its Selected_Language_* fields already filled.
        if (baseLanguage != null && !languages.Any(l => l.CultureCode == deviceCulture))
        {
            languages.Add(new CountrySelection
            {
                Id = baseLanguage.Id,
                PrefixCode = baseLanguage.CultureName,
                CultureCode = baseLanguage.CultureCode,
                CultureName = baseLanguage.CultureName,
                FlagLink = baseLanguage.FlagLink,
                Selected_Language_CultureCode = baseLanguage.CultureCode,
                Selected_Language_CultureName = baseLanguage.CultureName,
                Selected_Language_FlagLink = baseLanguage.FlagLink,
                Selected_Language_Id = baseLanguage.Id,
            });
        }

        // If the country has only the one language, finish right away
        if (languages.Count == 1)
        {
            // With exactly one entry, whether the country's own or the appended device culture,
            // that culture is copied onto the country and the picker closes. With zero entries the
            // code falls through and shows an empty language list.
            var onlyLanguage = languages[0];
            country.CultureCode = onlyLanguage.CultureCode;
            country.CultureName = onlyLanguage.CultureName;

            await ConfirmAndGoBack(country);
            return;
        }

        // Transition the UI state to show language data
        TitleText = Language.UI_CountryCodePickerSelectorText;
        // Builds a fresh collection each time, so the list bound to the view is replaced rather
        // than changed.
        Languages = new ObservableCollection<CountrySelection>(languages);
        IsShowingLanguages = true;

        // The country is stored only after the view has switched, and only on this path; the
        // single-language path above never sets it.
        _tempSelectedCountry = country;
    }

    
    private async Task ConfirmAndGoBack(CountrySelection selection)
    {
        // The message is sent before navigating back, and it is built from the same selection
        // object that the commands changed.
        WeakReferenceMessenger.Default.Send(new CountrySelectedMessage(selection));
        
        if (Shell.Current != null)
        {
            await Shell.Current.GoToAsync("..");
        }
    }
}

using System.Collections.ObjectModel;
using ObleVex.Core.Models;

namespace ObleVexUI.Services;

/// <summary>
/// Exposes the page's full country code list to the country picker.
/// </summary>
public interface ICountryPickerHost
{
    /// <summary>
    /// This can be null, so pickers must cope with a host that has no list.
    /// </summary>
    ObservableCollection<CountrySelection>? CountryCodes { get; }
}

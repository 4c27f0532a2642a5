using CommunityToolkit.Mvvm.Messaging.Messages;
using ObleVex.Core.Models;

namespace LannoTro.Core.Messages;

/// <summary>
/// Sent by the country picker with the country the user picked; the registration, change-number
/// and lost-phone forms take it as their selected country.
/// </summary>
public class CountrySelectedMessage : ValueChangedMessage<CountrySelection>
{
    /// <summary>
    /// Receivers read the picked country from the inherited Value property.
    /// </summary>
    public CountrySelectedMessage(CountrySelection value) : base(value)
    {
    }
}

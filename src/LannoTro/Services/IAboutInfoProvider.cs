/*
 * A contract whose GetItems returns a sequence of about-information items.
 */
using LannoTro.Models;

namespace LannoTro.Services;

public interface IAboutInfoProvider
{
    IEnumerable<AboutInfoItem> GetItems();
}

/*
 * Holds a calling page's name, initialised to an empty string.
 */
namespace ObleVex.Core.Models;

public class PageCaller
{
    public string PageName { get; set; } = string.Empty;
}

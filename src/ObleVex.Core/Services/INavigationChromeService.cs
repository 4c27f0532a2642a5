/*
 * Layout chrome state: bottom bar visibility, post-login phase, size updates and change events.
 */
namespace ObleVex.Core.Services;

public interface INavigationChromeService
{
    bool ShowBottomBar { get; }

    bool IsPostLoginPhase { get; set; }
    event Action ChromeChanged;
    event Action LayoutPreferencesChanged;
    void RaiseLayoutPreferencesChanged();
    void UpdateSize(double width, double height);
}

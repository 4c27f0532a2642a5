/*
 * A contract with one method that hides the keyboard; each implementation decides how.
 */
namespace ObleVexUI.Services;

public interface IKeyboardService
{
    void HideKeyboard();
}

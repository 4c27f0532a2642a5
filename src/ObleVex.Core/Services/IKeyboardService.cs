/*
 * Platform hook that dismisses the on-screen keyboard.
 */
namespace ObleVex.Core.Services;

public interface IKeyboardService
{
   void HideKeyboard();
}

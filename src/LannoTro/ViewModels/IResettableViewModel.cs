/*
 * A contract for a view model with a single Cleanup method.
 */
namespace LannoTro.ViewModels;
public interface IResettableViewModel
{
    void Cleanup();
}

/*
 * Single entry point for shutting down the application.
 */
namespace ObleVex.Core.Services;

public interface IExitService
{
    void Exit();
}

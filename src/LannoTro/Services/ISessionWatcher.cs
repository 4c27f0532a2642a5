/*
 * A contract with one asynchronous session check, CheckAsync.
 */
namespace LannoTro.Services;

public interface ISessionWatcher
{
    Task CheckAsync();
}

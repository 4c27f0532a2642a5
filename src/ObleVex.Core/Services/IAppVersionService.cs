/*
 * Exposes the app's version and build as strings.
 */
namespace ObleVex.Core.Services;

public interface IAppVersionService
{
    string Version { get; }
    string Build { get; }
}

/*
 * Closes the app through the MAUI Application.Quit call, logging the platform first.
 */
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Services;

namespace ObleVex.Core.Platforms.Services
{
    public class ExitService : IExitService
    {
        private readonly string _logContext;

        public ExitService()
        {
            _logContext = GetType().Name;

            Tracer.Log(LogLevel.Debug, LogCategory.Integrity, _logContext,
                $"Ctor START");

            Tracer.Log(LogLevel.Debug, LogCategory.Integrity, _logContext,
                $"Ctor END");
        }

        public void Exit()
        {
            Tracer.Log(LogLevel.Warning, LogCategory.Integrity, _logContext,
                $"Exit triggered: Application.Quit() for {DeviceInfo.Platform}");

            // Application.Current is null when no MAUI Application instance exists. In that case
            // the quit request is dropped and only an error entry is logged; no exception reaches
            // the caller.
            if (Microsoft.Maui.Controls.Application.Current is not null)
            {
                Microsoft.Maui.Controls.Application.Current.Quit();
            }
            else
            {
                Tracer.Log(LogLevel.Error, LogCategory.Integrity, _logContext,
                    $"Exit FAILED: Application.Current is null");
            }
        }
    }
}

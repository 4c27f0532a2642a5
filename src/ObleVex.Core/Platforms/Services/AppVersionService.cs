/*
 * Exposes the app's version and build strings straight from MAUI AppInfo and logs both once at
 * construction.
 */
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Services;

namespace ObleVex.Core.Platforms.Services
{
    public class AppVersionService : IAppVersionService
    {
        private readonly string _logContext;

        public AppVersionService()
        {
            _logContext = GetType().Name;

            Tracer.Log(LogLevel.Debug, LogCategory.Integrity, _logContext,
                $"Ctor START");

            Tracer.Log(LogLevel.Info, LogCategory.Integrity, _logContext,
                $"App Identity: Version={AppInfo.VersionString}, Build={AppInfo.BuildString}");

            Tracer.Log(LogLevel.Debug, LogCategory.Integrity, _logContext,
                $"Ctor END");
        }

        /// <summary>
        /// These are the same AppInfo values the constructor logs, read again on each property
        /// access rather than cached.
        /// </summary>
        public string Version => AppInfo.VersionString;
        public string Build => AppInfo.BuildString;
    }
}

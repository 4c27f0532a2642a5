/*
 * Supplies the service base address by reading BaseAddress from the UploadSettings given to the
 * constructor. No platform-specific branching happens; the platform appears only in trace output.
 * GetBaseUrlWithTrace delegates to GetBaseUrl, so one call to it writes the START, resolved-URL
 * and END entries of both methods.
 */
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Models;

using ObleVex.Core.Enumerations;

namespace ObleVex.Core.Platforms.Services
{
    /// <summary>
    /// Cross-platform API endpoint resolver.
    /// Resolves the base address from the upload settings.
    /// </summary>
    public class ApiEndpointResolver : Core.Services.IApiEndpointResolver
    {
        private readonly UploadSettings _settings;

        /// <summary>
        /// Set from the runtime type name, so a derived resolver logs under its own class name.
        /// Because it is protected, derived types can reuse it.
        /// </summary>
        protected readonly string _logContext;

        /// <summary>
        /// Full platform context for tracing (e.g., ApiEndpointResolver (iOS))
        /// </summary>
        private string PlatformContext => $"{_logContext} ({DeviceInfo.Platform})";

        public ApiEndpointResolver(UploadSettings settings)
        {
            _logContext = GetType().Name;

            Tracer.Log(LogLevel.Debug, LogCategory.Integrity, _logContext,
                $"Ctor START");

            _settings = settings;

            Tracer.Log(LogLevel.Debug, LogCategory.Integrity, _logContext,
                $"Ctor END");
        }

        public string GetBaseUrl()
        {
            Tracer.Log(LogLevel.Debug, LogCategory.Integrity, PlatformContext,
                "GetBaseUrl START");

            // SSoT: Tutte le piattaforme attingono dalla BaseAddress unificata
            string url = _settings.BaseAddress;

            Tracer.Log(LogLevel.Debug, LogCategory.Integrity, PlatformContext,
                "Resolved URL=" + url);

            Tracer.Log(LogLevel.Debug, LogCategory.Integrity, PlatformContext,
                "GetBaseUrl END");

            // Returned exactly as stored, with no validation or fallback, so a null or empty
            // BaseAddress reaches callers unchanged.
            return url;
        }

        public string GetBaseUrlWithTrace()
        {
            Tracer.Log(LogLevel.Debug, LogCategory.Integrity, _logContext,
                "GetBaseUrlWithTrace START");

            // Reuses GetBaseUrl, so the URL is logged twice: once under the platform-qualified
            // context and once under the bare type name.
            string url = GetBaseUrl();

            Tracer.Log(LogLevel.Debug, LogCategory.Integrity, _logContext,
                "Resolved URL=" + url);

            Tracer.Log(LogLevel.Debug, LogCategory.Integrity, _logContext,
                "GetBaseUrlWithTrace END");

            return url;
        }
    }
}

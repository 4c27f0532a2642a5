/*
 * Runs a startup health probe over three MAUI platform APIs in a fixed order: the app-data
 * directory, device model and platform, then network-access state. Each probe has its own try
 * block. The first exception marks the report unhealthy, records a reason prefixed with the
 * failing area and returns at once, so later probes do not run. On success no report field is
 * touched, so IsHealthy on that path comes from HealthReport's own defaults. All work is
 * synchronous, and the Task is only an already-completed wrapper.
 */
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Services;

namespace ObleVex.Core.Platforms.Services
{
    public class AppHealthService : IAppHealthService
    {
        private readonly string _logContext;

        public AppHealthService()
        {
            _logContext = GetType().Name;

            Tracer.Log(LogLevel.Debug, LogCategory.Integrity, _logContext,
                $"Ctor START");

            Tracer.Log(LogLevel.Debug, LogCategory.Integrity, _logContext,
                $"Ctor END");
        }

        public Task<HealthReport> RunCriticalCheckAsync()
        {
            Tracer.Log(LogLevel.Info, LogCategory.Integrity, _logContext,
                $"RunCriticalCheckAsync START");

            var report = new HealthReport();

            try
            {
                // Verifica accesso esplicito al filesystem
                var dir = FileSystem.Current.AppDataDirectory;
                // An empty path is treated as a failure. Throwing sends it through the same catch
                // as a real exception, so both cases produce the same FailureReason format.
                if (string.IsNullOrEmpty(dir))
                {
                    throw new InvalidOperationException("FileSystem returned NULL or empty string.");
                }
                Tracer.Log(LogLevel.Debug, LogCategory.Integrity, _logContext,
                    $"Check 1/4: FileSystem access OK ({dir})");
            }
            catch (Exception ex)
            {
                report.IsHealthy = false;
                report.FailureReason = $"FileSystem Access Failed: {ex.Message}";
                Tracer.Log(LogLevel.Error, LogCategory.Integrity, _logContext, $"Check 1/4 FAILED: {report.FailureReason}");

                return Task.FromResult(report);
            }

            try
            {
                // Verifica accesso a DeviceInfo
                var model = DeviceInfo.Current.Model;
                var plat = DeviceInfo.Current.Platform;
                Tracer.Log(LogLevel.Debug, LogCategory.Integrity, _logContext,
                    $"Check 2/4: DeviceInfo OK (Model: {model}, Platform: {plat})");
            }
            catch (Exception ex)
            {
                report.IsHealthy = false;
                report.FailureReason = $"DeviceInfo Access Failed: {ex.Message}";
                Tracer.Log(LogLevel.Error, LogCategory.Integrity, _logContext, $"Check 2/4 FAILED: {report.FailureReason}");

                return Task.FromResult(report);
            }

            // This probe only tests that NetworkAccess can be read. An offline state still passes,
            // because the value is logged rather than checked.
            try
            {
                // Verifica accesso a Connectivity
                var access = Connectivity.Current.NetworkAccess;
                Tracer.Log(LogLevel.Debug, LogCategory.Integrity, _logContext,
                    $"Check 3/4: Connectivity OK (Status: {access})");
            }
            catch (Exception ex)
            {
                report.IsHealthy = false;
                report.FailureReason = $"Connectivity Access Failed: {ex.Message}";
                Tracer.Log(LogLevel.Error, LogCategory.Integrity, _logContext, $"Check 3/4 FAILED: {report.FailureReason}");

                return Task.FromResult(report);
            }

            Tracer.Log(LogLevel.Info, LogCategory.Integrity, _logContext,
                $"RunCriticalCheckAsync END - Result: HEALTHY");

            // Reached only when all three probes passed without throwing. The report is returned
            // as it was constructed.
            return Task.FromResult(report);
        }
    }
}

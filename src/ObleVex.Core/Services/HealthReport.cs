/*
 * Mutable status holder that starts out healthy with an empty failure reason.
 */
namespace ObleVex.Core.Services
{
    public class HealthReport
    {
        public bool IsHealthy { get; set; } = true;
        public string FailureReason { get; set; } = string.Empty;
    }
}

namespace ObleVex.Core.Configuration;

/// <summary>
/// Default idle settings: how long the app may stay untouched before the idle timeout is reached.
/// </summary>
public class IdleSettings
{
    /// <summary> Idle timeout in seconds, used until the user sets another one (ten minutes unless configured). </summary>
    public int IdleTimeoutSeconds { get; set; } = 600;
}

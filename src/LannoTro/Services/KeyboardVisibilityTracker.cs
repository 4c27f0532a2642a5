namespace LannoTro.Services;

/// <summary>
/// Bridges the platform keyboard-inset events into the app as a single static height value.
/// </summary>
public static class KeyboardVisibilityTracker
{
    /// <summary>Raised with the keyboard height in logical (dp) units; 0 when hidden.</summary>
    public static event Action<double>? HeightChanged;

    /// <summary>
    /// Subscribers run synchronously on the raising thread. The static event keeps them alive until
    /// they unsubscribe.
    /// </summary>
    public static void Raise(double heightDp) => HeightChanged?.Invoke(heightDp);
}

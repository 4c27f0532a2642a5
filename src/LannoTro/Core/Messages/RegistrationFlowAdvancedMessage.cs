namespace LannoTro.Core.Messages;

/// <summary>
/// Sent when the registration goes on past the coupon step: the registration form stops
/// skipping its next reset, so it is cleared when shown again.
/// </summary>
public record RegistrationFlowAdvancedMessage();

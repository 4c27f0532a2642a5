/*
 * Immutable positional record carrying one boolean, IsResumed, with value-based equality.
 */
namespace ObleVex.Core.Messages;

public record AppResumedMessage(bool IsResumed);

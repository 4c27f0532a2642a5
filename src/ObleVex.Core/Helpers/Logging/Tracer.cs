using ObleVex.Core.Enumerations;

namespace ObleVex.Core.Helpers.Logging;

/// <summary>
/// Project-wide trace writer: one line per record on the standard output,
/// stamped with time, level, category and the caller's context.
/// </summary>
public static class Tracer
{
    /// <summary>
    /// Writes a trace record.
    /// </summary>
    /// <param name="level">The severity of the record.</param>
    /// <param name="category">The functional area of the record.</param>
    /// <param name="context">The caller's context (usually its type name).</param>
    /// <param name="message">The text of the record.</param>
    public static void Log(LogLevel level, LogCategory category, string context, string message)
    {
        // Local time to the millisecond, no date. Level and category print as enum names; the
        // message is written as given, so embedded line breaks span several lines.
        Console.Out.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [{level}] [{category}] {context}: {message}");
    }
}

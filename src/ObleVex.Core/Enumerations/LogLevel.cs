namespace ObleVex.Core.Enumerations;

/// <summary>
/// Severity of a trace record written through <see cref="Helpers.Logging.Tracer"/>.
/// The upper-case and long spellings used by some callers are aliases of the same levels.
/// </summary>
public enum LogLevel
{
    Trace,
    Verbose,
    Debug,
    DevOnly,
    Info,
    Normal,
    Important,
    Warning,
    Error,
    Critical,

    /// <summary>
    /// Each alias shares the numeric value of its named level, so Warn == Warning.
    /// </summary>
    DEBUG = Debug,
    INFO = Info,
    Information = Info,
    WARNING = Warning,
    Warn = Warning,
    ERROR = Error
}

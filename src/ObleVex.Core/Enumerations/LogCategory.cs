namespace ObleVex.Core.Enumerations;

/// <summary>
/// Functional area a trace record written through <see cref="Helpers.Logging.Tracer"/> belongs to.
/// </summary>
public enum LogCategory
{
    /// <summary>
    /// These are distinct values, not aliases, even where names differ only by case (UI, Ui) or by
    /// style (LOG_*).
    /// </summary>
    General,
    App,
    Lifecycle,
    Initialization,
    Integrity,
    System,
    Permissions,
    Idle,
    Authentication,
    Connectivity,
    WebService,
    Service,
    MethodCall,
    Subscription,
    Validation,
    Data,
    Content,
    File,
    FileProcessing,
    Processing,
    Transfer,
    Presentation,
    View,
    UI,
    Ui,
    Exception,
    LOG_DEBUG,
    LOG_UI,
    LOG_WSERRORS,
    LOG_EXCEPTION
}

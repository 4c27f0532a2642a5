namespace ObleVex.Core.Models.Responses;

/// <summary>
/// Named RETCODE values of the password check and PUK reissue answers, compared with <see cref="ServiceOperationResult.RetCode"/>.
/// </summary>
public static class ReturnCode
{
    /// <summary> The operation succeeded. </summary>
    public const short OPERATION_OK = 1;

    /// <summary> The password is wrong (attempts left). </summary>
    public const short INVALID_PASSWORD = 0;

    /// <summary> Too many wrong attempts: locked for RETURNED_NUMERIC_VALUE seconds. </summary>
    public const short ACCOUNT_LOCKED = -3;

    /// <summary> The account is suspended: no PUK can be issued. </summary>
    public const short PUK_BLOCKED = -2;

    /// <summary> A PUK was sent recently: next one after RETURNED_NUMERIC_VALUE seconds. </summary>
    public const short PUK_SENDING_TOO_SOON = -429;

    /// <summary> The text message could not be sent. </summary>
    public const short SMS_FAILURE = -90;
}

using ObleVex.Core.Models.Responses;

namespace ObleVex.Core.Services;

/// <summary>
/// Every call takes keyauth first. Status-only operations return ServiceOperationResult, calls that
/// hand back account data return ServiceSingleResult&lt;User&gt;, and GetAlerts returns
/// ServiceListResult&lt;UserAlerts&gt;. The optional coupon and opType default to null, so callers
/// may omit them. RequestLostPhone and RequestLostPhoneForgot take the same country, culture and
/// phone. The first proves identity with a PUK and the second with a recovery code. CheckPuk asks
/// for a username, whereas ResetPassword and the lost-phone calls identify the account by uid.
/// </summary>
public interface ILoginService
{
    // Pattern result pour les opérations "sans données utiles" (login, logout...)
    /// <summary>
    /// Launches the login procedure.
    /// </summary>
    Task<ServiceOperationResult> Login(string keyauth, string username, string password);

    /// <summary>
    /// Validates an OTP code.
    /// </summary>
    Task<ServiceSingleResult<User>> ValOtp(string keyauth, string uid, string otp, string optype);

    /// <summary>
    /// Requests an OTP code.
    /// </summary>
    Task<ServiceSingleResult<User>> ReqOtp(
        string keyauth,
        string uid,
        string smsLang,
        string optype,
        short requests);

    /// <summary>
    /// Validates a user creation request.
    /// </summary>
    Task<ServiceOperationResult> SetUser(
        string keyauth,
        string username,
        string password,
        int country,
        string culture,
        string phone,
        string coupon = null);
    /// <summary>
    /// Checks username availability.
    /// </summary>
    Task<ServiceOperationResult> CheckUsernameAvailability(string keyauth, string username);

    /// <summary>
    /// Checks mobile number availability.
    /// </summary>
    Task<ServiceOperationResult> CheckMobileNumberAvailability(string keyauth, string mobile);

    /// <summary>
    /// Checks coupon validity.
    /// </summary>
    Task<ServiceOperationResult> CheckCoupon(string keyauth, string coupon);

    /// <summary>
    /// Checks password validity for change/set/reset flows.
    /// </summary>
    Task<ServiceOperationResult> CheckPasswordValidity(
        string keyauth,
        string password,
        string opType = null);

    /// <summary>
    /// Changes the user password.
    /// </summary>
    Task<ServiceSingleResult<User>> ChangePassword(
        string keyauth,
        string password,
        string smsLang);

    /// <summary>
    /// Resets the user password by UID.
    /// </summary>
    Task<ServiceSingleResult<User>> ResetPassword(
        string keyauth,
        string uid,
        string password);

    /// <summary>
    /// Changes user mobile number.
    /// </summary>
    Task<ServiceSingleResult<User>> ChangeMobileNumber(
        string keyauth,
        int country,
        string culture,
        string phone);

    /// <summary>
    /// Gets unread alerts count.
    /// </summary>
    Task<ServiceOperationResult> GetAlertsCount(string keyauth);

    /// <summary>
    /// Retrieves user alerts.
    /// </summary>
    Task<ServiceListResult<UserAlerts>> GetAlerts(string keyauth);

    /// <summary>
    /// Deletes user alerts.
    /// </summary>
    Task<ServiceOperationResult> DeleteAlerts(string keyauth);

    /// <summary>
    /// Gets user info.
    /// </summary>
    Task<ServiceSingleResult<User>> GetUserInfo(string keyauth);

    /// <summary>
    /// Validates the provided PUK code for the specified user.
    /// </summary>
    /// <param name="keyauth">The authentication key required to perform the operation.</param>
    /// <param name="username">The username associated with the PUK validation request.</param>
    /// <param name="puk">The PUK code to validate.</param>
    Task<ServiceSingleResult<User>> CheckPuk(string keyauth, string username, string puk);

    /// <summary>
    /// Requests reissue of user PUK code.
    /// </summary>
    Task<ServiceOperationResult> RequestPukReissue(
        string keyauth,
        string smsLang);

    /// <summary>
    /// Requests lost phone flow.
    /// </summary>
    Task<ServiceOperationResult> RequestLostPhone(
        string keyauth,
        string uid,
        string puk,
        int country,
        string cultureCode,
        string phone);

    /// <summary>
    /// Requests lost phone flow from recovery code.
    /// </summary>
    Task<ServiceOperationResult> RequestLostPhoneForgot(
        string keyauth,
        string uid,
        string recoveryCode,
        int country,
        string cultureCode,
        string phone);

    /// <summary>
    /// Deletes the current user account.
    /// </summary>
    Task<ServiceSingleResult<User>> DelUser(string keyauth);

    /// <summary>
    /// Logs out the current user.
    /// </summary>
    Task<ServiceOperationResult> Logout(string keyauth);
}

/*
 * Wrappers for the User endpoints, each posting one request object through the shared
 * "StandardApiClient" named client. Every method follows the same path: it logs a START line,
 * copies its arguments into a request DTO that always includes keyauth, and returns the awaited
 * result of the base SendPostRequestAsync. Each method passes its own pair of negative numbers to
 * that helper, and within this class no pair repeats; for example, Login uses -1/-3 and Logout
 * uses -55/-57. Apart from its log tag and whatever the base class keeps, the class holds no
 * state, so its methods impose no call order of their own.
 */
using System;
using System.Threading.Tasks;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Models.Requests;
using ObleVex.Core.Models.Responses;
using System.Net.Http;

namespace ObleVex.Core.Services
{
    /// <summary>
    /// Relies on BaseHttpClient for the HTTP client and for SendPostRequestAsync; no method here
    /// checks connectivity itself.
    /// </summary>
    public class LoginService : BaseHttpClient, ILoginService
    {
        /// <summary>
        /// Type name, used as the context for every Tracer entry of this service.
        /// </summary>
        private readonly string _logContext;

        public LoginService(IHttpClientFactory httpClientFactory, IConnectivityProvider connectivityProvider)
            : base(httpClientFactory, connectivityProvider, "StandardApiClient") // Pull from Shared Pool
        {
            _logContext = GetType().Name;
            Tracer.Log(LogLevel.Debug, LogCategory.Service, _logContext, "LoginService initialized with shared Standard Client.");
        }

        /// <summary>
        /// Logs the username in plain text at Information level; the password goes only into the
        /// request body. The result is a plain operation result, so this call returns no User.
        /// </summary>
        public async Task<ServiceOperationResult> Login(string keyauth, string username, string password)
        {
            Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, $"Login START - User: {username}");
            var request = new LoginRequest { Keyauth = keyauth, Username = username, Password = password };
            return await SendPostRequestAsync<LoginRequest, ServiceOperationResult>("User/Login", request, -1, -3);
        }

        /// <summary>
        /// Identifies the user by uid rather than username and returns a single User result; optype
        /// is passed through unchanged, with no check made here.
        /// </summary>
        public async Task<ServiceSingleResult<User>> ValOtp(string keyauth, string uid, string otp, string optype)
        {
            Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, $"ValOtp START - Uid: {uid}");
            var request = new ValOtpRequest { Keyauth = keyauth, Uid = uid, Otp = otp, Optype = optype };
            return await SendPostRequestAsync<ValOtpRequest, ServiceSingleResult<User>>("User/ValOtp", request, -4, -6);
        }

        /// <summary>
        /// The requests count is a short sent as given. The DTO property here is OpType, while
        /// ValOtp's is Optype, so the two request types are not interchangeable.
        /// </summary>
        public async Task<ServiceSingleResult<User>> ReqOtp(string keyauth, string uid, string smsLang, string optype, short requests)
        {
            Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, $"ReqOtp START - Uid: {uid}");
            var request = new ReqOtpRequest { Keyauth = keyauth, Uid = uid, SmsLang = smsLang, OpType = optype, Requests = requests };
            return await SendPostRequestAsync<ReqOtpRequest, ServiceSingleResult<User>>("User/ReqOtp", request, -7, -9);
        }

        /// <summary>
        /// coupon defaults to null and is sent as given. country is an int, and culture fills
        /// CultureCode; ChangeMobileNumber and both lost-phone requests use the same split.
        /// </summary>
        public async Task<ServiceOperationResult> SetUser(string keyauth, string username, string password, int country, string culture, string phone, string? coupon = null)
        {
            Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, $"SetUser START - User: {username}");
            var request = new SetUserRequest { Keyauth = keyauth, Username = username, Password = password, Country = country, CultureCode = culture, Phone = phone, Coupon = coupon };
            return await SendPostRequestAsync<SetUserRequest, ServiceOperationResult>("User/SetUser", request, -10, -12);
        }

        /// <summary>
        /// Logs the username being checked, whereas the mobile check below logs no argument.
        /// </summary>
        public async Task<ServiceOperationResult> CheckUsernameAvailability(string keyauth, string username)
        {
            Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, $"CheckUsernameAvailability START - User: {username}");
            var request = new CheckUsernameRequest { Keyauth = keyauth, Username = username };
            return await SendPostRequestAsync<CheckUsernameRequest, ServiceOperationResult>("User/CheckUsernameAvailability", request, -13, -15);
        }

        /// <summary>
        /// The mobile number is not written to the log line.
        /// </summary>
        public async Task<ServiceOperationResult> CheckMobileNumberAvailability(string keyauth, string mobile)
        {
            Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "CheckMobileNumberAvailability START");
            var request = new CheckMobileNumberRequest { Keyauth = keyauth, Mobile = mobile };
            return await SendPostRequestAsync<CheckMobileNumberRequest, ServiceOperationResult>("User/CheckMobileNumberAvailability", request, -16, -18);
        }

        /// <summary>
        /// The password argument fills NewPassword; the request carries only keyauth, uid and that
        /// new value.
        /// </summary>
        public async Task<ServiceSingleResult<User>> ResetPassword(string keyauth, string uid, string password)
        {
            Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "ResetPassword START");
            var request = new ResetPasswordRequest { Keyauth = keyauth, Uid = uid, NewPassword = password };
            return await SendPostRequestAsync<ResetPasswordRequest, ServiceSingleResult<User>>("User/ResetPassword", request, -22, -24);
        }

        /// <summary>
        /// GetAlertsCount, GetAlerts and DeleteAlerts all send the same AlertsRequest holding only
        /// keyauth, and they differ only in path, result type and code pair.
        /// </summary>
        public async Task<ServiceOperationResult> GetAlertsCount(string keyauth)
        {
            Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "GetAlertsCount START");
            var request = new AlertsRequest { Keyauth = keyauth };
            return await SendPostRequestAsync<AlertsRequest, ServiceOperationResult>("User/GetUserAlertsCount", request, -25, -27);
        }

        public async Task<ServiceListResult<UserAlerts>> GetAlerts(string keyauth)
        {
            Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "GetAlerts START");
            var request = new AlertsRequest { Keyauth = keyauth };
            return await SendPostRequestAsync<AlertsRequest, ServiceListResult<UserAlerts>>("User/GetUserAlerts", request, -28, -30);
        }

        public async Task<ServiceOperationResult> DeleteAlerts(string keyauth)
        {
            Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "DeleteAlerts START");
            var request = new AlertsRequest { Keyauth = keyauth };
            return await SendPostRequestAsync<AlertsRequest, ServiceOperationResult>("User/DeleteUserAlerts", request, -31, -33);
        }

        /// <summary>
        /// Unlike ResetPassword, no uid is sent; smsLang goes along with the new password, and the
        /// result wraps a User.
        /// </summary>
        public async Task<ServiceSingleResult<User>> ChangePassword(string keyauth, string password, string smsLang)
        {
            Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "ChangePassword START");
            var request = new ChangePasswordRequest { Keyauth = keyauth, NewPassword = password, SmsLang = smsLang };
            return await SendPostRequestAsync<ChangePasswordRequest, ServiceSingleResult<User>>("User/ChangePassword", request, -34, -36);
        }

        /// <summary>
        /// opType is optional and is sent as null when omitted.
        /// </summary>
        public async Task<ServiceOperationResult> CheckPasswordValidity(string keyauth, string password, string? opType = null)
        {
            Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "CheckPasswordValidity START");
            var request = new CheckPasswordRequest { Keyauth = keyauth, Password = password, OpType = opType };
            return await SendPostRequestAsync<CheckPasswordRequest, ServiceOperationResult>("User/CheckPasswordValidity", request, -37, -39);
        }

        /// <summary>
        /// Sends the same country, culture and phone fields as SetUser, but returns a User result
        /// instead of an operation result.
        /// </summary>
        public async Task<ServiceSingleResult<User>> ChangeMobileNumber(string keyauth, int country, string culture, string phone)
        {
            Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "ChangeMobileNumber START");
            var request = new ChangeMobileNumberRequest { Keyauth = keyauth, Country = country, CultureCode = culture, Phone = phone };
            return await SendPostRequestAsync<ChangeMobileNumberRequest, ServiceSingleResult<User>>("User/ChangeMobileNumber", request, -40, -42);
        }

        /// <summary>
        /// Shares UserRequest with DelUser and Logout; only the path, the result type and the code
        /// pair tell the three apart.
        /// </summary>
        public async Task<ServiceSingleResult<User>> GetUserInfo(string keyauth)
        {
            Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "GetUserInfo START");
            var request = new UserRequest { Keyauth = keyauth };
            return await SendPostRequestAsync<UserRequest, ServiceSingleResult<User>>("User/GetUser", request, -43, -45);
        }

        /// <summary>
        /// Logs the username but not the puk value.
        /// </summary>
        public async Task<ServiceSingleResult<User>> CheckPuk(string keyauth, string username, string puk)
        {
            Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, $"CheckPuk START - User: {username}");
            var request = new CheckPukRequest { Keyauth = keyauth, Username = username, Puk = puk };
            return await SendPostRequestAsync<CheckPukRequest, ServiceSingleResult<User>>("User/CheckPuk", request, -58, -60);
        }

        /// <summary>
        /// Sends only keyauth and smsLang.
        /// </summary>
        public async Task<ServiceOperationResult> RequestPukReissue(string keyauth, string smsLang)
        {
            Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "RequestPukReissue START");
            var request = new PukReissueRequest { Keyauth = keyauth, SmsLang = smsLang };
            return await SendPostRequestAsync<PukReissueRequest, ServiceOperationResult>("User/RequestPukReissue", request, -61, -63);
        }

        /// <summary>
        /// Carries uid and puk plus the new country, culture and phone. RequestLostPhoneForgot
        /// below sends the same fields, with RecoveryCode in place of Puk.
        /// </summary>
        public async Task<ServiceOperationResult> RequestLostPhone(string keyauth, string uid, string puk, int country, string cultureCode, string phone)
        {
            Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "RequestLostPhone START");
            var request = new LostPhoneRequest { Keyauth = keyauth, Uid = uid, Puk = puk, Country = country, CultureCode = cultureCode, Phone = phone };
            return await SendPostRequestAsync<LostPhoneRequest, ServiceOperationResult>("User/RequestLostPhone", request, -64, -66);
        }

        /// <summary>
        /// Field order and types mirror RequestLostPhone, except that recoveryCode replaces puk.
        /// </summary>
        public async Task<ServiceOperationResult> RequestLostPhoneForgot(string keyauth, string uid, string recoveryCode, int country, string cultureCode, string phone)
        {
            Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "RequestLostPhoneForgot START");
            var request = new LostPhoneForgotRequest { Keyauth = keyauth, Uid = uid, RecoveryCode = recoveryCode, Country = country, CultureCode = cultureCode, Phone = phone };
            return await SendPostRequestAsync<LostPhoneForgotRequest, ServiceOperationResult>("User/RequestLostPhoneForgot", request, -67, -69);
        }

        /// <summary>
        /// Returns ServiceSingleResult&lt;User&gt; rather than an operation result; its pair
        /// -49/-51 sits between GetUserInfo's and CheckCoupon's.
        /// </summary>
        public async Task<ServiceSingleResult<User>> DelUser(string keyauth)
        {
            Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "DelUser START");
            var request = new UserRequest { Keyauth = keyauth };
            return await SendPostRequestAsync<UserRequest, ServiceSingleResult<User>>("User/DelUser", request, -49, -51);
        }

        /// <summary>
        /// Checks a coupon on its own, apart from the optional coupon field that SetUser sends.
        /// </summary>
        public async Task<ServiceOperationResult> CheckCoupon(string keyauth, string coupon)
        {
            Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "CheckCoupon START");
            var request = new CheckCouponRequest { Keyauth = keyauth, Coupon = coupon };
            return await SendPostRequestAsync<CheckCouponRequest, ServiceOperationResult>("User/CheckCoupon", request, -52, -54);
        }

        /// <summary>
        /// Sends only keyauth, and this class keeps no token of its own to clear afterwards.
        /// </summary>
        public async Task<ServiceOperationResult> Logout(string keyauth)
        {
            Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, "Logout START");
            var request = new UserRequest { Keyauth = keyauth };
            return await SendPostRequestAsync<UserRequest, ServiceOperationResult>("User/Logout", request, -55, -57);
        }
    }
}

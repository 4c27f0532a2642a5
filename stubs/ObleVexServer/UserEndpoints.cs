// The replacement for the app's server: the User/* routes (LoginService, SessionCheckService) and
// Country/* routes (CountriesInfoService), answered from the Store.
namespace ObleVexServer;

public static class UserEndpoints
{
    static readonly System.Text.RegularExpressions.Regex Credential = new("^[a-zA-Z0-9]{4,64}$");

    public static void Map(WebApplication app, Store s)
    {
        // ---------------- before login (zero keyauth) ----------------

        app.MapPost("/User/Login", (Req r) =>
        {
            lock (s.Gate)
            {
                var u = s.UserByName(r.Username);
                if (u is null) return Api.Ok(-1, "USER_NOT_FOUND");
                if (u.RequiresPuk) return Api.Ok(-4, "PUK_REQUIRED");
                if (Locked(u) is { } wait) return Api.Ok(-3, "ACCOUNT_LOCKED", number: wait);
                if (!Store.Verify(r.Password ?? "", u.PasswordHash))
                {
                    u.LoginFails++;
                    if (u.LoginFails >= 2 * Store.FailsBeforeLock)
                    {
                        // The second run of failures asks for the PUK (then ResetPassword).
                        u.RequiresPuk = true;
                        return Api.Ok(-4, "PUK_REQUIRED");
                    }
                    return Failure(u, u.LoginFails, 0, -2, "INVALID_CREDENTIALS");
                }
                u.LoginFails = 0;
                string constant = "OK";
                if (u.PendingPhone is { } change && change.EffectiveAt <= DateTime.UtcNow)
                {
                    (u.IdCountry, u.CultureCode, u.Phone, u.PendingPhone) = (change.IdCountry, change.CultureCode, change.Phone, null);
                    s.AddAlert(u, "Your lost-phone request has been applied: your mobile number has changed.", 1);
                    constant = "PRE_LOGIN_PHONE_CHANGED";
                }
                var op = s.StartOp("L", u, Phone(u), u.CultureCode);
                return Api.Ok(1, constant, text: op.Id);
            }
        });

        app.MapPost("/User/ValOtp", (Req r, HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                var op = s.FindOp(r.Uid, r.OpType ?? "");
                if (op is null) return Api.Ok(-6, "OPERATION_NOT_FOUND");
                if (op.Expires < DateTime.UtcNow)
                {
                    s.Ops.Remove(op.Id);
                    return Api.Ok(-6, "OPERATION_EXPIRED");
                }
                if (op.OtpExpires < DateTime.UtcNow) return Api.Ok(-3, "OTP_EXPIRED");
                if (!string.Equals(op.Otp, r.Otp?.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    if (++op.Fails < Store.MaxOtpFails) return Api.Ok(-1, "OTP_NOT_VALID");
                    s.Ops.Remove(op.Id);
                    return Api.Ok(-4, "OTP_TOO_MANY_ATTEMPTS");
                }

                var u = s.UserById(op.UserId);
                if (op.Letter != "V") s.Ops.Remove(op.Id);
                switch (op.Letter)
                {
                    case "L" when u != null:
                        return Api.Ok(1, "OK", UserData(ctx, u, s.OpenSession(u).Token));

                    case "R":
                        return Register(ctx, s, op);

                    case "V" when u != null:
                        // Authorises User/ResetPassword for this operation id.
                        op.Validated = true;
                        op.Expires = DateTime.UtcNow + Store.OpLife;
                        return Api.Ok(1, "OK", UserData(ctx, u, op.Id));

                    case "P" when u != null:
                        u.PasswordHash = op.PasswordHash!;
                        s.EndSessions(u, "SESSION_REVOKED");
                        s.AddAlert(u, "Your password has been changed.", 1);
                        return Api.Ok(1, "OK", UserData(ctx, u));

                    case "N" when u != null:
                        var e164 = Store.E164(op.IdCountry, op.Phone);
                        if (e164 is null || s.PhoneTaken(e164)) return Api.Ok(-5, "DATABASE_MOBILE_NUMBER_INVALID");
                        (u.IdCountry, u.CultureCode, u.Phone) = (op.IdCountry, op.CultureCode!, op.Phone!);
                        s.AddAlert(u, "Your mobile number has been changed.", 1);
                        return Api.Ok(1, "OK", UserData(ctx, u));

                    case "K" when u != null:
                        IssuePuk(s, u);
                        s.AddAlert(u, "A new PUK has been sent to your phone.", 1);
                        return Api.Ok(1, "OK", UserData(ctx, u));

                    case "H" when u != null:
                        var due = DateTime.UtcNow + Store.LostPhoneDelay;
                        u.PendingPhone = new LostPhoneChange(op.IdCountry, op.CultureCode!, op.Phone!, due);
                        s.AddAlert(u, $"A lost-phone request has been registered; your number changes on {due.ToLocalTime():d}.", 2);
                        return Api.Ok(1, "OK", UserData(ctx, u));

                    default:
                        return Api.Ok(-1, "USER_NOT_FOUND");
                }
            }
        });

        app.MapPost("/User/ReqOtp", (Req r) =>
        {
            lock (s.Gate)
            {
                var op = s.FindOp(r.Uid, Letter(r.OpType));
                if (r.Requests == 6)
                {
                    // The client abandons the flow: drop the operation (and with R the pending registration).
                    if (op != null) s.Ops.Remove(op.Id);
                    return Api.Ok(1, "OPERATION_ROLLED_BACK");
                }
                if (op is null) return Api.Ok(-1, "USER_NOT_FOUND");
                if (op.Expires < DateTime.UtcNow)
                {
                    s.Ops.Remove(op.Id);
                    return Api.Ok(-3, "OPERATION_EXPIRED");
                }
                if (op.Sends >= Store.MaxOtpSends)
                {
                    s.Ops.Remove(op.Id);
                    return Api.Ok(-4, "OTP_TOO_MANY_REQUESTS");
                }
                var to = op.Letter is "R" or "N" or "H" ? Store.E164(op.IdCountry, op.Phone)! : Phone(s.UserById(op.UserId)!);
                op.Fails = 0;
                s.SendOtp(op, to, r.SmsLang);
                return Api.Ok(1, "OK");
            }
        });

        app.MapPost("/User/SetUser", (Req r) =>
        {
            lock (s.Gate)
            {
                if (!Credential.IsMatch(r.Username ?? "") || !Credential.IsMatch(r.Password ?? "")) return Api.Ok(-3, "DATABASE_USERNAME_INVALID");
                if (s.UsernameTaken(r.Username!)) return Api.Ok(-2, "DATABASE_USER_ALREADY_EXISTS");
                var e164 = Store.E164(r.Country, r.Phone);
                if (e164 is null) return Api.Ok(-1, "DATABASE_MOBILE_NUMBER_INVALID");
                if (s.PhoneTaken(e164)) return Api.Ok(-2, "DATABASE_USER_ALREADY_EXISTS");
                string? coupon = null;
                if (!string.IsNullOrWhiteSpace(r.Coupon))
                {
                    coupon = Store.CleanKey(r.Coupon);
                    if (CouponCheck(s, coupon) is { } refusal) return refusal;
                }
                var culture = string.IsNullOrEmpty(r.CultureCode) ? Store.Country(r.Country)!.BaseCulture : r.CultureCode;
                var op = s.StartOp("R", null, e164, culture, o =>
                {
                    (o.Username, o.PasswordHash, o.Coupon) = (r.Username, Store.Hash(r.Password!), coupon);
                    (o.IdCountry, o.CultureCode, o.Phone) = (r.Country, culture, r.Phone!.Trim());
                });
                return Api.Ok(1, "OK", text: op.Id);
            }
        });

        app.MapPost("/User/CheckUsernameAvailability", (Req r) =>
        {
            lock (s.Gate)
                return s.UsernameTaken(r.Username ?? "") ? Api.Ok(0, "DATABASE_USER_ALREADY_EXISTS") : Api.Ok(1, "OK");
        });

        app.MapPost("/User/CheckMobileNumberAvailability", (Req r) =>
        {
            lock (s.Gate)
            {
                var mobile = (r.Mobile ?? "").Trim();
                var e164 = Store.Countries.Where(c => mobile.StartsWith(c.InternationalCode))
                    .Select(c => Store.E164(c.Id, mobile[c.InternationalCode.Length..])).FirstOrDefault(e => e != null);
                if (e164 is null) return Api.Ok(0, "DATABASE_MOBILE_NUMBER_INVALID");
                return s.PhoneTaken(e164) ? Api.Ok(0, "DATABASE_USER_ALREADY_EXISTS") : Api.Ok(1, "OK");
            }
        });

        app.MapPost("/User/CheckCoupon", (Req r) =>
        {
            lock (s.Gate)
                return CouponCheck(s, Store.CleanKey(r.Coupon)) ?? Api.Ok(1, "OK");
        });

        app.MapPost("/User/CheckPuk", (Req r, HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                var u = s.UserByName(r.Username);
                if (u is null) return Api.Ok(-1, "USER_NOT_FOUND");
                if (Locked(u) is { } wait) return Api.Ok(-3, "ACCOUNT_LOCKED", number: wait);
                if (!Store.Verify(Store.CleanKey(r.Puk), u.PukHash)) return Failure(u, ++u.PukFails, 0, -2, "PUK_NOT_VALID");
                u.PukFails = 0;
                var op = s.StartOp("V", u, Phone(u), u.CultureCode);
                return Api.Ok(1, "OK", UserData(ctx, u, op.Id));
            }
        });

        app.MapPost("/User/ResetPassword", (Req r, HttpContext ctx) =>
        {
            lock (s.Gate)
            {
                var op = s.FindOp(r.Uid, "V");
                var u = s.UserById(op?.UserId);
                if (op is null || u is null || !op.Validated) return Api.Ok(-1, "OPERATION_NOT_FOUND");
                if (op.Expires < DateTime.UtcNow)
                {
                    s.Ops.Remove(op.Id);
                    return Api.Ok(-6, "OPERATION_EXPIRED");
                }
                if (!Credential.IsMatch(r.NewPassword ?? "")) return Api.Ok(-5, "PASSWORD_INVALID");
                s.Ops.Remove(op.Id);
                u.PasswordHash = Store.Hash(r.NewPassword!);
                (u.RequiresPuk, u.LoginFails, u.PukFails, u.LockedUntil) = (false, 0, 0, default);
                s.EndSessions(u, "SESSION_REVOKED");
                IssuePuk(s, u);
                s.AddAlert(u, "Your password has been reset; a new PUK has been sent to your phone.", 1);
                return Api.Ok(1, "OK", UserData(ctx, u));
            }
        });

        app.MapPost("/User/RequestLostPhone", (Req r) => LostPhone(s, r, r.Puk, forgot: false));
        app.MapPost("/User/RequestLostPhoneForgot", (Req r) => LostPhone(s, r, r.RecoveryCode, forgot: true));

        // ---------------- after login (keyauth = session) ----------------

        app.MapUser(s, "/User/CheckSession", (r, u, ctx) => Api.Ok(1, "OK"));

        app.MapUser(s, "/User/Logout", (r, u, ctx) =>
        {
            s.Sessions[Api.Token(ctx, r.Keyauth)].Ended = "SESSION_EXPIRED";
            return Api.Ok(1, "OK");
        });

        app.MapUser(s, "/User/GetUser", (r, u, ctx) => Api.Ok(1, "OK", UserData(ctx, u)));

        app.MapUser(s, "/User/DelUser", (r, u, ctx) =>
        {
            var data = UserData(ctx, u);
            s.DeleteUser(u);
            return Api.Ok(1, "DATABASE_USER_DELETION_OK", data);
        });

        app.MapUser(s, "/User/GetUserAlertsCount", (r, u, ctx) => Api.Ok(1, "OK", number: s.Alerts.Count(a => a.UserId == u.Id && !a.Read)));

        app.MapUser(s, "/User/GetUserAlerts", (r, u, ctx) =>
        {
            var alerts = s.Alerts.Where(a => a.UserId == u.Id).OrderByDescending(a => a.Created).ToList();
            alerts.ForEach(a => a.Read = true);
            return Api.Ok(1, "OK", alerts.Select(a => new { MESSAGE_BODY = a.Body, CREATION_DATE = a.Created, SEVERITY = a.Severity }).ToList());
        });

        app.MapUser(s, "/User/DeleteUserAlerts", (r, u, ctx) => Api.Ok(1, "OK", number: s.Alerts.RemoveAll(a => a.UserId == u.Id)));

        app.MapUser(s, "/User/CheckPasswordValidity", (r, u, ctx) =>
        {
            if (Locked(u) is { } wait) return Api.Ok(-3, "ACCOUNT_LOCKED", number: wait);
            if (!Store.Verify(r.Password ?? "", u.PasswordHash))
            {
                if (++u.PasswordFails % Store.FailsBeforeLock != 0) return Api.Ok(0, "INVALID_PASSWORD");
                u.LockedUntil = DateTime.UtcNow + Store.LockTime;
                return Api.Ok(-3, "ACCOUNT_LOCKED", number: (long)Store.LockTime.TotalSeconds);
            }
            u.PasswordFails = 0;
            return Api.Ok(1, "OK");
        });

        app.MapUser(s, "/User/ChangePassword", (r, u, ctx) =>
        {
            if (!Credential.IsMatch(r.NewPassword ?? "")) return Api.Ok(-1, "PASSWORD_INVALID");
            if (Store.Verify(r.NewPassword!, u.PasswordHash)) return Api.Ok(-5, "PASSWORD_SAME_AS_CURRENT");
            s.StartOp("P", u, Phone(u), r.SmsLang, o => o.PasswordHash = Store.Hash(r.NewPassword!));
            return Api.Ok(1, "OK", UserData(ctx, u));
        });

        app.MapUser(s, "/User/ChangeMobileNumber", (r, u, ctx) =>
        {
            var e164 = Store.E164(r.Country, r.Phone);
            if (e164 is null || s.PhoneTaken(e164)) return Api.Ok(-1, "DATABASE_MOBILE_NUMBER_INVALID");
            s.StartOp("N", u, e164, r.CultureCode, o => (o.IdCountry, o.CultureCode, o.Phone) = (r.Country, r.CultureCode, r.Phone!.Trim()));
            return Api.Ok(1, "OK", UserData(ctx, u));
        });

        app.MapUser(s, "/User/RequestPukReissue", (r, u, ctx) =>
        {
            s.StartOp("K", u, Phone(u), r.SmsLang);
            return Api.Ok(1, "OK");
        });

        // ---------------- countries ----------------

        app.MapPost("/Country/GetCountriesInfo", (HttpContext ctx) =>
            Api.Ok(1, "OK", Store.Countries.Select(c => CountryRow(ctx, c, c.BaseCulture)).ToList()));

        // The languages of the country the picker names (by its DisplayName), and the country a culture is spoken in (each culture has one here).
        app.MapPost("/Country/GetCountryLanguages", (Req r, HttpContext ctx) =>
            Api.Ok(1, "OK", Store.Countries.Where(c => c.DisplayName == r.CountryName)
                .SelectMany(c => c.Cultures.Select(culture => CountryRow(ctx, c, culture))).ToList()));

        app.MapPost("/Country/GetCountryBaseCultureInfo", (Req r, HttpContext ctx) =>
            Api.Ok(1, "OK", Store.Countries.SelectMany(c => c.Cultures.Where(k => k.Equals(r.CultureCode, StringComparison.OrdinalIgnoreCase))
                .Select(k => CountryRow(ctx, c, k))).ToList()));
    }

    // ---------------- helpers ----------------

    static string Phone(User u) => Store.E164(u.IdCountry, u.Phone) ?? Store.Country(u.IdCountry)?.InternationalCode + u.Phone;

    /// <summary>The client's two-letter caller (ReqOtp's OpType) as the operation letter (ValOtp's Optype).</summary>
    static string Letter(string? caller) => caller switch
    {
        "LP" => "L", "RP" => "R", "CP" => "P", "VP" => "V", "CN" => "N", "KP" => "K", "LH" or "VH" => "H", _ => caller ?? ""
    };

    static long? Locked(User u) =>
        u.LockedUntil > DateTime.UtcNow ? (long)Math.Ceiling((u.LockedUntil - DateTime.UtcNow).TotalSeconds) : null;

    /// <summary>A wrong password or PUK: plain refusal, or every third time a lock (with its seconds).</summary>
    static IResult Failure(User u, int fails, short plain, short locking, string constant)
    {
        if (fails % Store.FailsBeforeLock != 0) return Api.Ok(plain, constant);
        u.LockedUntil = DateTime.UtcNow + Store.LockTime;
        return Api.Ok(locking, "ACCOUNT_LOCKED", number: (long)Store.LockTime.TotalSeconds);
    }

    static IResult? CouponCheck(Store s, string coupon)
    {
        if (coupon.Length is < 4 or > 16) return Api.Ok(-8, "DATABASE_COUPON_INVALID_FORMAT");
        return s.Users.Any(u => u.Coupon == coupon) ? null : Api.Ok(-6, "DATABASE_COUPON_NOT_FOUND");
    }

    static void IssuePuk(Store s, User u)
    {
        var puk = Store.RandomCode(12);
        u.PukHash = Store.Hash(puk);
        s.SendSms(Phone(u), u.CultureCode, $"Your ObleVex PUK: {Store.FormatKey(puk)}", puk);
    }

    /// <summary>ValOtp R: the pending registration becomes the account.</summary>
    static IResult Register(HttpContext ctx, Store s, PendingOp op)
    {
        var u = new User
        {
            Username = op.Username!, PasswordHash = op.PasswordHash!, IdCountry = op.IdCountry,
            CultureCode = op.CultureCode!, Phone = op.Phone!, Coupon = s.NewCoupon()
        };
        var recovery = Store.RandomCode(12);
        u.RecoveryHash = Store.Hash(recovery);
        s.Users.Add(u);
        IssuePuk(s, u);
        s.AddAlert(u, "Welcome to ObleVex.");
        if (op.Coupon != null && s.Users.FirstOrDefault(x => x.Coupon == op.Coupon) is { } referrer)
        {
            referrer.RewardedBytes += Store.GiB;
            s.AddAlert(referrer, $"{u.Username} joined with your coupon: 1 GB has been added to your space.");
        }
        Console.WriteLine($"[ObleVexServer] user {u.Username} registered; recovery code {Store.FormatKey(recovery)}");
        return Api.Ok(1, "OK", UserData(ctx, u, recovery: Store.FormatKey(recovery)));
    }

    static IResult LostPhone(Store s, Req r, string? secret, bool forgot)
    {
        lock (s.Gate)
        {
            var u = s.FindUserByUid(r.Uid);
            if (u is null) return Api.Ok(-401, "REQUEST_EXPIRED");
            if (Locked(u) is { } wait) return Api.Ok(-3, "ACCOUNT_LOCKED", number: wait);
            if (!Store.Verify(Store.CleanKey(secret), forgot ? u.RecoveryHash : u.PukHash)) return Failure(u, ++u.PukFails, 0, -2, "PUK_NOT_VALID");
            u.PukFails = 0;
            if (u.PendingPhone is { } pending && pending.EffectiveAt > DateTime.UtcNow)
                return Api.Ok(-409, "LOST_PHONE_ALREADY_PENDING", number: (long)(pending.EffectiveAt - DateTime.UtcNow).TotalSeconds);
            var e164 = Store.E164(r.Country, r.Phone);
            if (e164 is null || s.PhoneTaken(e164)) return Api.Ok(-1, "DATABASE_MOBILE_NUMBER_INVALID");
            s.StartOp("H", u, e164, r.CultureCode, o => (o.IdCountry, o.CultureCode, o.Phone) = (r.Country, r.CultureCode, r.Phone!.Trim()));
            return Api.Ok(1, "OK");
        }
    }

    static string Flag(HttpContext ctx, CountryInfo c) => $"{ctx.Request.Scheme}://{ctx.Request.Host}/flags/{c.Iso}.png";

    static object CountryRow(HttpContext ctx, CountryInfo c, string culture)
    {
        var home = Store.LanguageCountry(c, culture) ?? c;
        return new
        {
            IdCountry = home.Id, c.Continent, CountryName = c.Name, c.DisplayName, c.InternationalCode, c.MobilePrefixes,
            CultureCode = culture, CultureName = Store.CultureName(culture), FlagLink = Flag(ctx, home),
            IsEnabled = true, OfficialCulturesCount = c.Cultures.Length
        };
    }

    /// <summary>The client's User object (UPPER_SNAKE names); UNIQUEID is the session token or operation id where the client takes it as such.</summary>
    static object UserData(HttpContext ctx, User u, string? uniqueId = null, string? recovery = null)
    {
        var c = Store.Country(u.IdCountry)!;
        var lang = Store.LanguageCountry(c, u.CultureCode);
        return new
        {
            UNIQUEID = uniqueId ?? u.Id, USERNAME = u.Username, PASSWORD = "", CREATION = u.Creation, LEVEL = u.Level,
            IS_ACTIVE = true, CULTURE_CODE = u.CultureCode, LANGUAGE = Store.CultureName(u.CultureCode), PHONE = u.Phone,
            INTERNATIONAL_CODE = c.InternationalCode, FLAG_LINK = Flag(ctx, c), COUPON = u.Coupon, ID_COUNTRY = u.IdCountry,
            LANGUAGE_FLAG_LINK = lang is null ? null : Flag(ctx, lang), RECOVERY_CODE = recovery
        };
    }
}

// The replacement for the app's server: its in-memory state (users, pending operations with
// one-time codes, sessions, stored files, activity log, alerts, countries) and the "SMS gateway",
// which prints each text message on the console.
using System.Security.Cryptography;

namespace ObleVexServer;

public sealed class User
{
    public string Id = Guid.NewGuid().ToString();
    public string Username = "";
    public string PasswordHash = "";
    public DateTime Creation = DateTime.UtcNow;
    public byte Level;
    public int IdCountry;
    public string CultureCode = "";
    public string Phone = "";
    public string PukHash = "";
    public string RecoveryHash = "";
    public string Coupon = "";
    public long RewardedBytes;
    public int LoginFails, PasswordFails, PukFails;
    public DateTime LockedUntil;
    public bool RequiresPuk;
    /// <summary>Uploads held (the real server's account hold, e.g. a renewal payment that failed): no billing here sets it.</summary>
    public bool OnHold;
    public LostPhoneChange? PendingPhone;
}

public sealed record LostPhoneChange(int IdCountry, string CultureCode, string Phone, DateTime EffectiveAt);

/// <summary>A pending operation waiting for its one-time code (letters as the client's Optype).</summary>
public sealed class PendingOp
{
    public string Id = Guid.NewGuid().ToString();
    public string Letter = "";
    public string? UserId;
    public string Otp = "";
    public DateTime OtpExpires, Expires;
    public int Fails, Sends;
    public bool Validated;
    // Payload: registration (R), new password (P), new phone (N, H).
    public string? Username, PasswordHash, Coupon, CultureCode, Phone;
    public int IdCountry;
}

public sealed class Session
{
    public string Token = Guid.NewGuid().ToString();
    public string UserId = "";
    /// <summary>null while active, else the constant the client shows (SESSION_REPLACED, ...).</summary>
    public string? Ended;
}

/// <summary>A stored file, once per checksum (SHA-512, lower-case hex) whoever uploaded it.</summary>
public sealed class Blob
{
    public string Checksum = "", Path = "";
    public long Length;
    public int Refs;
}

public sealed record Thumb(byte[] Data, int Width, int Height, string Mime);

public sealed class Content
{
    public string Id = Guid.NewGuid().ToString();
    public string OwnerId = "";
    public Blob Blob = null!;
    public string Name = "", Extension = "", Category = "", Mime = "";
    public string? Metadata;
    public Thumb? Tiny, Full;
    public DateTime UploadDate = DateTime.UtcNow;
    public List<Tag> Tags = [];
}

public sealed record Tag(string Id, string Word, bool IsAutomatic);

public sealed record Activity(string UserId, string Type, DateTime At, string Category, long Bytes, string[] Tags);

public sealed class Alert
{
    public string UserId = "";
    public string Body = "";
    public DateTime Created = DateTime.UtcNow;
    public byte Severity;
    public bool Read;
}

public sealed record CountryInfo(int Id, string Iso, string Continent, string Name, string DisplayName,
    string InternationalCode, string MobilePrefixes, string BaseCulture, string[] Cultures);

/// <summary>A text message "sent" to a phone.</summary>
public sealed record Sms(string To, string Lang, string Text, string? Code);

public sealed class Store
{
    public const string ZeroId = "00000000-0000-0000-0000-000000000000";
    public const long GiB = 1L << 30;
    const string CodeAlphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
    public static readonly TimeSpan OtpLife = TimeSpan.FromMinutes(5), OpLife = TimeSpan.FromMinutes(15), LockTime = TimeSpan.FromSeconds(60);
    public const int MaxOtpFails = 3, MaxOtpSends = 4, FailsBeforeLock = 3;

    public readonly object Gate = new();
    public readonly List<User> Users = [];
    public readonly Dictionary<string, PendingOp> Ops = [];
    public readonly Dictionary<string, Session> Sessions = [];
    public readonly Dictionary<string, Blob> Blobs = [];
    public readonly List<Content> Contents = [];
    public readonly List<Activity> Activities = [];
    public readonly List<Alert> Alerts = [];
    readonly List<Sms> _outbox = [];
    public readonly string BlobDir;
    /// <summary>How long a lost-phone change waits before it applies.</summary>
    public static readonly TimeSpan LostPhoneDelay = TimeSpan.FromDays(30);

    public Store()
    {
        BlobDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ObleVexServer-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(BlobDir);
    }

    /// <summary>The text messages sent so far (what the console shows).</summary>
    public Sms[] SentMessages { get { lock (_outbox) return [.. _outbox]; } }

    // ---------------- countries ----------------

    public static readonly CountryInfo[] Countries =
    [
        new(1, "it", "Europe", "Italy", "Italia", "+39", "3", "it-IT", ["it-IT"]),
        new(2, "fr", "Europe", "France", "France", "+33", "6,7", "fr-FR", ["fr-FR"]),
        new(3, "de", "Europe", "Germany", "Deutschland", "+49", "15,16,17", "de-DE", ["de-DE"]),
        new(4, "es", "Europe", "Spain", "España", "+34", "6,7", "es-ES", ["es-ES"]),
        new(5, "gb", "Europe", "United Kingdom", "United Kingdom", "+44", "7", "en-GB", ["en-GB"]),
        new(6, "us", "North America", "United States", "United States", "+1", "", "en-US", ["en-US", "es-US"]),
        new(7, "mx", "North America", "Mexico", "México", "+52", "", "es-MX", ["es-MX"]),
        new(8, "ch", "Europe", "Switzerland", "Schweiz", "+41", "7", "de-CH", ["de-CH", "fr-CH", "it-CH"]),
        new(9, "ca", "North America", "Canada", "Canada", "+1", "", "en-CA", ["en-CA", "fr-CA"]),
        new(10, "be", "Europe", "Belgium", "Belgique", "+32", "4", "fr-BE", ["fr-BE", "nl-BE"]),
        new(11, "nl", "Europe", "Netherlands", "Nederland", "+31", "6", "nl-NL", ["nl-NL"]),
        new(12, "pt", "Europe", "Portugal", "Portugal", "+351", "9", "pt-PT", ["pt-PT"]),
        new(13, "br", "South America", "Brazil", "Brasil", "+55", "", "pt-BR", ["pt-BR"]),
    ];

    static readonly Dictionary<string, string> CultureNames = new(StringComparer.OrdinalIgnoreCase)
    {
        ["it-IT"] = "Italiano (Italia)", ["fr-FR"] = "Français (France)", ["de-DE"] = "Deutsch (Deutschland)",
        ["es-ES"] = "Español (España)", ["en-GB"] = "English (United Kingdom)", ["en-US"] = "English (United States)",
        ["es-US"] = "Español (Estados Unidos)", ["es-MX"] = "Español (México)", ["de-CH"] = "Deutsch (Schweiz)",
        ["fr-CH"] = "Français (Suisse)", ["it-CH"] = "Italiano (Svizzera)", ["en-CA"] = "English (Canada)",
        ["fr-CA"] = "Français (Canada)", ["fr-BE"] = "Français (Belgique)", ["nl-BE"] = "Nederlands (België)",
        ["nl-NL"] = "Nederlands (Nederland)", ["pt-PT"] = "Português (Portugal)", ["pt-BR"] = "Português (Brasil)",
    };

    public static string CultureName(string culture) => CultureNames.GetValueOrDefault(culture, culture);

    public static CountryInfo? Country(int id) => Countries.FirstOrDefault(c => c.Id == id);

    /// <summary>The country a language comes from (fr-CH → France), for the split flag; null when it is the country's own.</summary>
    public static CountryInfo? LanguageCountry(CountryInfo country, string culture)
    {
        if (string.Equals(country.BaseCulture, culture, StringComparison.OrdinalIgnoreCase)) return null;
        var lang = culture.Split('-')[0];
        return Countries.FirstOrDefault(c => c.BaseCulture.Equals(culture, StringComparison.OrdinalIgnoreCase))
            ?? Countries.FirstOrDefault(c => c.BaseCulture.StartsWith(lang + "-", StringComparison.OrdinalIgnoreCase)) ?? country;
    }

    /// <summary>International form of a national number, or null when the number does not fit the country.</summary>
    public static string? E164(int idCountry, string? phone)
    {
        var c = Country(idCountry);
        phone = phone?.Trim();
        if (c is null || string.IsNullOrEmpty(phone) || phone.Length is < 9 or > 12 || !phone.All(char.IsAsciiDigit)) return null;
        if (c.MobilePrefixes.Length > 0 && !c.MobilePrefixes.Split(',').Any(p => phone.StartsWith(p.Trim()))) return null;
        return c.InternationalCode + phone;
    }

    /// <summary>True when a user or a pending registration/change already holds this international number.</summary>
    public bool PhoneTaken(string e164) =>
        Users.Any(u => E164(u.IdCountry, u.Phone) == e164
                       || (u.PendingPhone is { } p && E164(p.IdCountry, p.Phone) == e164))
        || Ops.Values.Any(o => o.Letter is "R" && o.Expires > DateTime.UtcNow && E164(o.IdCountry, o.Phone) == e164);

    public bool UsernameTaken(string username) =>
        Users.Any(u => u.Username.Equals(username, StringComparison.OrdinalIgnoreCase))
        || Ops.Values.Any(o => o.Letter == "R" && o.Expires > DateTime.UtcNow && string.Equals(o.Username, username, StringComparison.OrdinalIgnoreCase));

    // ---------------- secrets ----------------

    public static string Hash(string secret)
    {
        var salt = RandomNumberGenerator.GetBytes(16);
        var hash = Rfc2898DeriveBytes.Pbkdf2(secret, salt, 100_000, HashAlgorithmName.SHA256, 32);
        return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(hash);
    }

    public static bool Verify(string secret, string stored)
    {
        var parts = stored.Split(':');
        if (parts.Length != 2) return false;
        var hash = Rfc2898DeriveBytes.Pbkdf2(secret, Convert.FromBase64String(parts[0]), 100_000, HashAlgorithmName.SHA256, 32);
        return CryptographicOperations.FixedTimeEquals(hash, Convert.FromBase64String(parts[1]));
    }

    public static string RandomCode(int length)
    {
        while (true)
        {
            var chars = new char[length];
            for (int i = 0; i < length; i++) chars[i] = CodeAlphabet[RandomNumberGenerator.GetInt32(CodeAlphabet.Length)];
            if (chars.Any(char.IsAsciiDigit)) return new string(chars);
        }
    }

    /// <summary>PUK and recovery code as the client shows and sends them: XXXX-XXXX-XXXX.</summary>
    public static string FormatKey(string code) => string.Join('-', code.Chunk(4).Select(c => new string(c)));

    /// <summary>Letters and digits only, upper case (the client sends PUKs, codes and coupons formatted).</summary>
    public static string CleanKey(string? code) => new((code ?? "").Where(char.IsAsciiLetterOrDigit).Select(char.ToUpperInvariant).ToArray());

    public string NewCoupon()
    {
        string code;
        do code = RandomCode(8); while (Users.Any(u => u.Coupon == code));
        return code;
    }

    // ---------------- the SMS gateway ----------------

    public void SendSms(string to, string? lang, string text, string? code = null)
    {
        var sms = new Sms(to, string.IsNullOrEmpty(lang) ? "en" : lang, text, code);
        lock (_outbox) _outbox.Add(sms);
        Console.WriteLine($"[SMS] to {sms.To} ({sms.Lang}): {sms.Text}");
    }

    // ---------------- pending operations ----------------

    /// <summary>Starts (or restarts) an operation for a user and sends its one-time code.</summary>
    public PendingOp StartOp(string letter, User? user, string to, string? lang, Action<PendingOp>? fill = null)
    {
        if (user != null)
            foreach (var old in Ops.Values.Where(o => o.UserId == user.Id && o.Letter == letter).ToList())
                Ops.Remove(old.Id);
        var op = new PendingOp { Letter = letter, UserId = user?.Id, Expires = DateTime.UtcNow + OpLife };
        fill?.Invoke(op);
        Ops[op.Id] = op;
        SendOtp(op, to, lang);
        return op;
    }

    public void SendOtp(PendingOp op, string to, string? lang)
    {
        op.Otp = RandomCode(8);
        op.OtpExpires = DateTime.UtcNow + OtpLife;
        op.Sends++;
        SendSms(to, lang, $"ObleVex code ({op.Letter}): {op.Otp}", op.Otp);
    }

    /// <summary>
    /// Finds the operation a Uid stands for: the operation itself, or the one of that letter belonging to
    /// the user the Uid names (a session token, or the id of another of the user's pending operations).
    /// </summary>
    public PendingOp? FindOp(string? uid, string letter)
    {
        if (string.IsNullOrEmpty(uid)) return null;
        if (Ops.TryGetValue(uid, out var op) && op.Letter == letter) return op;
        var userId = Sessions.TryGetValue(uid, out var s) && s.Ended is null ? s.UserId : op?.UserId;
        return userId is null ? null : Ops.Values.FirstOrDefault(o => o.UserId == userId && o.Letter == letter);
    }

    /// <summary>The user a Uid names: a session token, or one of the user's pending operations.</summary>
    public User? FindUserByUid(string? uid)
    {
        if (string.IsNullOrEmpty(uid)) return null;
        if (Sessions.TryGetValue(uid, out var s) && s.Ended is null) return UserById(s.UserId);
        return Ops.TryGetValue(uid, out var op) && op.Expires > DateTime.UtcNow ? UserById(op.UserId) : null;
    }

    public User? UserById(string? id) => id is null ? null : Users.FirstOrDefault(u => u.Id == id);

    public User? UserByName(string? name) => Users.FirstOrDefault(u => u.Username.Equals(name ?? "", StringComparison.OrdinalIgnoreCase));

    // ---------------- sessions, alerts ----------------

    public Session OpenSession(User user)
    {
        foreach (var old in Sessions.Values.Where(s => s.UserId == user.Id && s.Ended is null))
            old.Ended = "SESSION_REPLACED";
        var session = new Session { UserId = user.Id };
        Sessions[session.Token] = session;
        return session;
    }

    public void EndSessions(User user, string reason)
    {
        foreach (var s in Sessions.Values.Where(s => s.UserId == user.Id && s.Ended is null)) s.Ended = reason;
    }

    public void AddAlert(User user, string body, byte severity = 0) =>
        Alerts.Add(new Alert { UserId = user.Id, Body = body, Severity = severity });

    // ---------------- storage ----------------

    public long Used(User user) => Contents.Where(c => c.OwnerId == user.Id).Sum(c => c.Blob.Length);

    /// <summary>The free gigabyte and what coupons earned; nothing is paid for here (no billing).</summary>
    public static long TotalAllocated(User user) => GiB + user.RewardedBytes;

    /// <summary>Drops one reference to a blob; the file goes with the last one.</summary>
    public void Release(Blob blob)
    {
        if (--blob.Refs > 0) return;
        Blobs.Remove(blob.Checksum);
        try { File.Delete(blob.Path); } catch (IOException) { }
    }

    public void DeleteUser(User user)
    {
        foreach (var c in Contents.Where(c => c.OwnerId == user.Id).ToList()) { Contents.Remove(c); Release(c.Blob); }
        foreach (var s in Sessions.Values.Where(s => s.UserId == user.Id).ToList()) Sessions.Remove(s.Token);
        foreach (var o in Ops.Values.Where(o => o.UserId == user.Id).ToList()) Ops.Remove(o.Id);
        Alerts.RemoveAll(a => a.UserId == user.Id);
        Activities.RemoveAll(a => a.UserId == user.Id);
        Users.Remove(user);
    }

    // ---------------- files ----------------

    public static string Category(string ext) => ext switch
    {
        "jpg" or "jpeg" or "png" or "gif" or "bmp" or "webp" or "tif" or "tiff" or "heic" or "heif" or "svg" or "ico" or "avif" => "Image",
        "mp3" or "wav" or "flac" or "aac" or "ogg" or "oga" or "opus" or "m4a" or "wma" or "aiff"
            or "mp4" or "m4v" or "mkv" or "avi" or "mov" or "wmv" or "webm" or "3gp" or "mpg" or "mpeg" => "Multimedia",
        "pdf" or "doc" or "docx" or "xls" or "xlsx" or "ppt" or "pptx" or "odt" or "ods" or "odp" or "rtf" or "txt"
            or "csv" or "md" or "json" or "xml" or "html" or "htm" or "epub" => "Document",
        _ => "Others"
    };

    public static string Mime(string ext) => ext switch
    {
        "jpg" or "jpeg" => "image/jpeg", "png" => "image/png", "gif" => "image/gif", "bmp" => "image/bmp",
        "webp" => "image/webp", "tif" or "tiff" => "image/tiff", "heic" => "image/heic", "svg" => "image/svg+xml",
        "mp3" => "audio/mpeg", "wav" => "audio/wav", "flac" => "audio/flac", "aac" => "audio/aac", "ogg" or "oga" or "opus" => "audio/ogg",
        "m4a" => "audio/mp4", "wma" => "audio/x-ms-wma", "mp4" or "m4v" => "video/mp4", "mkv" => "video/x-matroska",
        "avi" => "video/x-msvideo", "mov" => "video/quicktime", "wmv" => "video/x-ms-wmv", "webm" => "video/webm",
        "mpg" or "mpeg" => "video/mpeg", "3gp" => "video/3gpp",
        "pdf" => "application/pdf", "txt" or "md" or "csv" => "text/plain", "json" => "application/json", "xml" => "application/xml",
        "html" or "htm" => "text/html", "doc" => "application/msword",
        "docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
        "xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
        _ => "application/octet-stream"
    };
}

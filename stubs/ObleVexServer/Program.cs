// The replacement for the app's server (the ObleVex back end, which is not ours and can't be had):
// an ASP.NET Core minimal API on Kestrel, bound to 127.0.0.1 by --urls (default http://127.0.0.1:5080).
// Every route is POST at the root ("User/Login" → /User/Login), JSON in and out, answers computed from
// the in-memory Store. Business outcomes are HTTP 200 with RETCODE (1 = success); an unknown or ended
// session is HTTP 401 with the envelope {RETCODE:-401, RETCODE_CONSTANT: SESSION_EXPIRED |
// SESSION_REPLACED | SESSION_REVOKED}. Text messages (one-time codes, PUK) are printed on the console
// as "[SMS] to +39...: ...", standing in for the SMS gateway (and kept in Store.SentMessages); the
// recovery code, which the app shows once, is printed as "[ObleVexServer] user ... registered; recovery code ...".
// Start: dotnet run --project stubs/ObleVexServer -- --urls http://127.0.0.1:5080
//
// Routes of IContentInfoService (chosen here; the client's ContentInfoService uses the same ones):
//   Content/GetContent        ContentRequest {Keyauth, Tags, Top, Skip, Categories, NameContains,
//                             UploadFromUtc, UploadToUtc, Extensions}          → ServiceListResult<ContentInfo>
//   Content/GetPreview        PreviewRequest {Keyauth, IdContent}             → ServiceSingleResult<PreviewFull>
//   Content/GetMediaPreview   PreviewRequest {Keyauth, IdContent}             → ServiceSingleResult<MediaPreviewFull>
//   Content/AssociateFile     {Keyauth, Tags, Checksum} (JSON, like the others) → ServiceOperationResult
//   Content/GetContentTags    ContentTagsRequest {Keyauth, UuidContent}       → ServiceListResult<ContentTagInfo>
//   Content/UpdateContentTags UpdateContentTagsRequest {Keyauth, UuidContent, Tags} → ServiceOperationResult
//   Content/DeleteContent     DeleteContentRequest {Keyauth, UuidContent}     → ServiceOperationResult

ObleVexServer.ServerApp.Build(args).Run();

namespace ObleVexServer
{
    using System.Text.Json;
    using System.Text.Json.Serialization;

    public static class ServerApp
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";

        /// <summary>
        /// Builds the server. Arguments as on the command line: --urls http://127.0.0.1:0 picks a free port
        /// (read it from app.Urls after StartAsync). The state is the Store singleton in app.Services.
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
                builder.WebHost.UseUrls(DefaultUrl);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = null);
            builder.Services.ConfigureHttpJsonOptions(o =>
            {
                o.SerializerOptions.PropertyNamingPolicy = null;
                o.SerializerOptions.DictionaryKeyPolicy = null;
                o.SerializerOptions.PropertyNameCaseInsensitive = true;
                o.SerializerOptions.NumberHandling = JsonNumberHandling.AllowReadingFromString;
            });
            var store = new Store();
            builder.Services.AddSingleton(store);

            var app = builder.Build();
            app.Lifetime.ApplicationStopped.Register(() =>
            {
                try { Directory.Delete(store.BlobDir, true); } catch (IOException) { }
            });
            UserEndpoints.Map(app, store);
            ContentEndpoints.Map(app, store);
            return app;
        }
    }

    /// <summary>The client's result envelope (ServiceOperationResult and its Data-carrying kin).</summary>
    public class Result
    {
        [JsonPropertyName("RETCODE")] public short RetCode { get; set; }
        [JsonPropertyName("RETCODE_CONSTANT")] public string? RetCodeConstant { get; set; }
        [JsonPropertyName("MESSAGE")] public string? Message { get; set; }
        [JsonPropertyName("RETURNED_NUMERIC_VALUE")] public long? ReturnedNumericValue { get; set; }
        [JsonPropertyName("RETURNED_TEXT_VALUE")] public string? ReturnedTextValue { get; set; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] public object? Data { get; set; }
    }

    /// <summary>Every field any client request carries (read case-insensitively; Optype and OpType are one).</summary>
    public class Req
    {
        public string? Keyauth { get; set; }
        public string? Uid { get; set; }
        public string? Username { get; set; }
        public string? Password { get; set; }
        public string? NewPassword { get; set; }
        public string? Otp { get; set; }
        public string? OpType { get; set; }
        public short Requests { get; set; }
        public string? SmsLang { get; set; }
        public int Country { get; set; }
        public string? CultureCode { get; set; }
        public string? Phone { get; set; }
        public string? Mobile { get; set; }
        public string? Coupon { get; set; }
        public string? Puk { get; set; }
        public string? RecoveryCode { get; set; }
        public string? CountryName { get; set; }
        public string? PeriodType { get; set; }
        public int? PeriodValue { get; set; }
        public int? Year { get; set; }
        public int? Month { get; set; }
        public string? CategoryName { get; set; }
        public string? Text { get; set; }
        public string? Today { get; set; }
        public string? Tags { get; set; }
        public int? Top { get; set; }
        public int? Skip { get; set; }
        public string? Categories { get; set; }
        public string? NameContains { get; set; }
        public DateTime? UploadFromUtc { get; set; }
        public DateTime? UploadToUtc { get; set; }
        public string? Extensions { get; set; }
        public string? IdContent { get; set; }
        public string? UuidContent { get; set; }
        public string? Checksum { get; set; }
        public string? BlobName { get; set; }
    }

    public static class Api
    {
        public static IResult Ok(short code, string? constant = null, object? data = null, long? number = null, string? text = null) =>
            Results.Json(new Result { RetCode = code, RetCodeConstant = constant, Data = data, ReturnedNumericValue = number, ReturnedTextValue = text });

        /// <summary>
        /// The session user for an authenticated call (token in the body's Keyauth, else the keyauth header),
        /// or, in <paramref name="refusal"/>, the 401 answer the client reads as "session ended".
        /// Call under the store's lock.
        /// </summary>
        public static User? SessionUser(this Store store, HttpContext ctx, string? keyauth, out IResult refusal)
        {
            var token = Token(ctx, keyauth);
            string constant = "SESSION_EXPIRED";
            if (store.Sessions.TryGetValue(token, out var session))
            {
                if (session.Ended is null && store.UserById(session.UserId) is { } user)
                {
                    refusal = Results.Empty;
                    return user;
                }
                constant = session.Ended ?? constant;
            }
            refusal = Results.Json(new Result { RetCode = -401, RetCodeConstant = constant, Message = "Session ended." }, statusCode: 401);
            return null;
        }

        /// <summary>Maps a route for a signed-in user: answered under the store's lock, or refused with 401 (SessionUser).</summary>
        public static void MapUser(this WebApplication app, Store s, string route, Func<Req, User, HttpContext, IResult> answer) =>
            app.MapPost(route, (Req r, HttpContext ctx) =>
            {
                lock (s.Gate)
                    return s.SessionUser(ctx, r.Keyauth, out var refusal) is { } u ? answer(r, u, ctx) : refusal;
            });

        public static string Token(HttpContext ctx, string? keyauth) =>
            string.IsNullOrEmpty(keyauth) || keyauth == Store.ZeroId ? ctx.Request.Headers["keyauth"].ToString() : keyauth;
    }
}

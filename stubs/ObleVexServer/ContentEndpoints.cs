// The replacement for the app's server: the Content/* routes (ContentTransferService, the raw
// Content/CheckExists call of UploadViewModel, IContentInfoService), Tag/*, Statistics/*,
// Consumption/* and Subscription/* routes, answered from the Store.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace ObleVexServer;

public static class ContentEndpoints
{
    const long MaxPreviewBytes = 50L << 20;

    public static void Map(WebApplication app, Store s)
    {
        // ---------------- transfer ----------------

        app.MapPost("/Content/Upload", async (HttpContext ctx) =>
        {
            User? u;
            IResult refusal;
            lock (s.Gate) u = s.SessionUser(ctx, null, out refusal);
            if (u is null) return refusal;

            var boundary = HeaderUtilities.RemoveQuotes(MediaTypeHeaderValue.Parse(ctx.Request.ContentType).Boundary).Value!;
            var reader = new MultipartReader(boundary, ctx.Request.Body);
            string tags = "", fileName = "", part = Path.Combine(s.BlobDir, Guid.NewGuid().ToString("N") + ".part");
            string? metadata = null, checksum = null;
            Thumb? tiny = null, full = null;
            long length = 0;
            while (await reader.ReadNextSectionAsync() is { } section)
            {
                var disposition = ContentDispositionHeaderValue.Parse(section.ContentDisposition);
                switch (HeaderUtilities.RemoveQuotes(disposition.Name).Value)
                {
                    case "tags":
                        tags = await new StreamReader(section.Body).ReadToEndAsync();
                        break;
                    case "metadata":
                        metadata = await new StreamReader(section.Body).ReadToEndAsync();
                        break;
                    case "tinyThumb":
                        tiny = await ReadThumb(section);
                        break;
                    case "fullThumb":
                        full = await ReadThumb(section);
                        break;
                    case "file":
                        fileName = disposition.FileNameStar.HasValue ? disposition.FileNameStar.Value! : HeaderUtilities.RemoveQuotes(disposition.FileName).Value ?? "";
                        using (var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA512))
                        await using (var file = File.Create(part))
                        {
                            var buffer = new byte[131072];
                            int read;
                            while ((read = await section.Body.ReadAsync(buffer)) > 0)
                            {
                                hash.AppendData(buffer, 0, read);
                                await file.WriteAsync(buffer.AsMemory(0, read));
                                length += read;
                            }
                            checksum = Convert.ToHexStringLower(hash.GetHashAndReset());
                        }
                        break;
                }
            }
            if (checksum is null) return Api.Ok(-1, "ERROR_NO_FILE");

            lock (s.Gate)
            {
                if (u.OnHold || s.Used(u) + length > Store.TotalAllocated(u))
                {
                    File.Delete(part);
                    return Api.Ok(0, u.OnHold ? "ERROR_UPLOAD_ON_HOLD" : "ERROR_INSUFFICIENT_QUOTA");
                }
                if (s.Blobs.TryGetValue(checksum, out var blob))
                    File.Delete(part);
                else
                {
                    blob = new Blob { Checksum = checksum, Length = length, Path = Path.Combine(s.BlobDir, checksum) };
                    File.Move(part, blob.Path, true);
                    s.Blobs[checksum] = blob;
                }
                blob.Refs++;
                var ext = Path.GetExtension(fileName).TrimStart('.').ToLowerInvariant();
                var content = new Content
                {
                    OwnerId = u.Id, Blob = blob, Name = fileName, Extension = ext, Category = Store.Category(ext),
                    Mime = Store.Mime(ext), Metadata = metadata, Tiny = tiny, Full = full
                };
                SetTags(content, tags);
                Stored(s, u, content);
                return Api.Ok(1, "OK", text: content.Id);
            }
        });

        app.MapUser(s, "/Content/CheckExists", (r, u, ctx) => Results.Json(new { exists = s.Blobs.ContainsKey((r.Checksum ?? "").ToLowerInvariant()) }));

        app.MapUser(s, "/Content/AssociateFile", (r, u, ctx) =>
        {
            if (u.OnHold) return Api.Ok(0, "ERROR_UPLOAD_ON_HOLD");
            if (!s.Blobs.TryGetValue((r.Checksum ?? "").ToLowerInvariant(), out var blob)) return Api.Ok(-1, "ERROR_CONTENT_NOT_FOUND");
            var same = s.Contents.Where(c => c.Blob == blob).OrderByDescending(c => c.OwnerId == u.Id).First();
            if (same.OwnerId == u.Id)
            {
                // Already the user's: the new tags join the old ones.
                SetTags(same, string.Join(' ', same.Tags.Where(t => !t.IsAutomatic).Select(t => t.Word).Append(r.Tags ?? "")));
                return Api.Ok(1, "OK", text: same.Id);
            }
            if (s.Used(u) + blob.Length > Store.TotalAllocated(u)) return Api.Ok(0, "ERROR_INSUFFICIENT_QUOTA");
            blob.Refs++;
            var content = new Content
            {
                OwnerId = u.Id, Blob = blob, Name = same.Name, Extension = same.Extension, Category = same.Category,
                Mime = same.Mime, Metadata = same.Metadata, Tiny = same.Tiny, Full = same.Full
            };
            SetTags(content, r.Tags ?? "");
            Stored(s, u, content);
            return Api.Ok(1, "OK", text: content.Id);
        });

        app.MapUser(s, "/Content/Download", (r, u, ctx) =>
        {
            if (Owned(s, u, r.BlobName) is not { } c) return Results.NotFound();
            s.Activities.Add(new Activity(u.Id, "DOWNLOAD", DateTime.Now, c.Category, c.Blob.Length, [.. c.Tags.Select(t => t.Word)]));
            return Results.File(c.Blob.Path, c.Mime, c.Name);
        });

        // ---------------- stored content (IContentInfoService) ----------------

        app.MapUser(s, "/Content/GetContent", (r, u, ctx) =>
        {
            var wanted = Words.Split(r.Tags);
            var categories = List(r.Categories);
            var extensions = List(r.Extensions).Select(e => e.TrimStart('.')).ToList();
            var rows = s.Contents.Where(c => c.OwnerId == u.Id)
                .Where(c => categories.Count == 0 || categories.Contains(c.Category.ToLowerInvariant()))
                .Where(c => extensions.Count == 0 || extensions.Contains(c.Extension))
                .Where(c => string.IsNullOrWhiteSpace(r.NameContains) || c.Name.Contains(r.NameContains.Trim(), StringComparison.OrdinalIgnoreCase))
                .Where(c => r.UploadFromUtc is null || c.UploadDate >= r.UploadFromUtc.Value.ToUniversalTime())
                .Where(c => r.UploadToUtc is null || c.UploadDate < r.UploadToUtc.Value.ToUniversalTime())
                .Select(c => (Content: c, Score: wanted.Count(w => c.Tags.Any(t => t.Word == w))))
                .Where(x => wanted.Count == 0 || x.Score > 0)
                .OrderByDescending(x => x.Score).ThenByDescending(x => x.Content.UploadDate)
                .Skip(Math.Max(0, r.Skip ?? 0)).Take(r.Top is > 0 ? r.Top.Value : 50)
                .Select(x => ContentInfo(x.Content, x.Score)).ToList();
            return Api.Ok(1, "OK", rows);
        });

        app.MapUser(s, "/Content/GetPreview", (r, u, ctx) =>
        {
            if (Owned(s, u, r.IdContent) is not { } c) return Api.Ok(-1, "ERROR_CONTENT_NOT_FOUND");
            if ((c.Full ?? c.Tiny) is { } thumb)
                return Api.Ok(1, "OK", new { ImageData = thumb.Data, thumb.Width, thumb.Height, MimeType = thumb.Mime });
            if (c.Category == "Image" && c.Blob.Length <= MaxPreviewBytes)
                return Api.Ok(1, "OK", new { ImageData = File.ReadAllBytes(c.Blob.Path), Width = 0, Height = 0, MimeType = c.Mime });
            return Api.Ok(0, "PREVIEW_NOT_AVAILABLE");
        });

        app.MapUser(s, "/Content/GetMediaPreview", (r, u, ctx) =>
        {
            if (Owned(s, u, r.IdContent) is not { } c) return Api.Ok(-1, "ERROR_CONTENT_NOT_FOUND");
            if (c.Category != "Multimedia" || c.Blob.Length > MaxPreviewBytes) return Api.Ok(0, "PREVIEW_NOT_AVAILABLE");
            return Api.Ok(1, "OK", new { MediaData = File.ReadAllBytes(c.Blob.Path), PreviewDuration = (decimal)(Duration(c) ?? 0), MimeType = c.Mime });
        });

        app.MapUser(s, "/Content/GetContentTags", (r, u, ctx) =>
        {
            if (Owned(s, u, r.UuidContent) is not { } c) return Api.Ok(-1, "ERROR_CONTENT_NOT_FOUND");
            return Api.Ok(1, "OK", c.Tags.Select(t => new { UuidTag = t.Id, t.Word, t.IsAutomatic }).ToList());
        });

        app.MapUser(s, "/Content/UpdateContentTags", (r, u, ctx) =>
        {
            if (Owned(s, u, r.UuidContent) is not { } c) return Api.Ok(-1, "ERROR_CONTENT_NOT_FOUND");
            SetTags(c, r.Tags ?? "");
            return Api.Ok(1, "OK");
        });

        app.MapUser(s, "/Content/DeleteContent", (r, u, ctx) =>
        {
            if (Owned(s, u, r.UuidContent) is not { } c) return Api.Ok(-1, "ERROR_CONTENT_NOT_FOUND");
            s.Contents.Remove(c);
            s.Release(c.Blob);
            return Api.Ok(1, "OK");
        });

        // ---------------- words (the real server uses language models here) ----------------

        app.MapUser(s, "/Tag/ExtractTags", (r, u, ctx) =>
        {
            var tags = Words.Split(r.Text);
            return tags.Count > 0 ? Api.Ok(1, "OK", tags) : Api.Ok(0, "TAGS_NOT_FOUND", tags);
        });

        app.MapUser(s, "/Tag/ExtractSearchQuery", (r, u, ctx) =>
        {
            var today = DateTime.TryParseExact(r.Today, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var t) ? t : DateTime.Today;
            var query = Words.SearchQuery(r.Text ?? "", today, s.Contents.Where(c => c.OwnerId == u.Id).ToList());
            return query is null ? Api.Ok(0, "QUERY_NOT_UNDERSTOOD") : Api.Ok(1, "OK", query);
        });

        // ---------------- statistics, storage, level ----------------

        app.MapUser(s, "/Statistics/GetUserCategoryStatistics", (r, u, ctx) =>
            Api.Ok(1, "OK", Shares(s.Contents.Where(c => c.OwnerId == u.Id).ToList(), "Category", c => c.Category)));

        app.MapUser(s, "/Statistics/GetExtensionStatsByCategory", (r, u, ctx) =>
            Api.Ok(1, "OK", Shares(s.Contents.Where(c => c.OwnerId == u.Id && string.Equals(c.Category, r.CategoryName, StringComparison.OrdinalIgnoreCase)).ToList(),
                "Extension", c => c.Extension)));

        app.MapUser(s, "/Statistics/GetUserActivityTrend", (r, u, ctx) =>
        {
            if (Window(r) is not var (from, to, bucket)) return Api.Ok(-1, "INVALID_PERIOD", Array.Empty<object>());
            return Api.Ok(1, "OK", s.Activities.Where(a => a.UserId == u.Id && a.At >= from && a.At < to)
                .GroupBy(a => (Start: bucket(a.At), a.Type, a.Category)).OrderBy(g => g.Key.Start)
                .Select(g => new
                {
                    g.Key.Start.Year, Quarter = (g.Key.Start.Month - 1) / 3 + 1, g.Key.Start.Month, Week = ISOWeek.GetWeekOfYear(g.Key.Start),
                    g.Key.Start.Day, g.Key.Start.Hour, ActivityCounter = (long)g.Count(), TotalWeight = (long?)g.Sum(a => a.Bytes),
                    ActivityType = g.Key.Type, g.Key.Category
                }).ToList());
        });

        app.MapUser(s, "/Statistics/GetUserTagUsageStats", (r, u, ctx) =>
        {
            if (Window(r) is not var (from, to, _)) return Api.Ok(-1, "INVALID_PERIOD", Array.Empty<object>());
            return Api.Ok(1, "OK", s.Activities.Where(a => a.UserId == u.Id && a.Type == "UPLOAD" && a.At >= from && a.At < to)
                .SelectMany(a => a.Tags).GroupBy(w => w).OrderByDescending(g => g.Count()).ThenBy(g => g.Key).Take(50)
                .Select(g => new { TagWord = g.Key, r.PeriodType, UsageCount = (long)g.Count(), PeriodFrom = from, PeriodTo = to }).ToList());
        });

        app.MapUser(s, "/Consumption/GetStorageSummary", (r, u, ctx) =>
        {
            long free = Store.GiB, rewarded = u.RewardedBytes, total = Store.TotalAllocated(u), used = s.Used(u);
            long usedFree = Math.Min(used, free), usedRewarded = used - usedFree;
            long available = Math.Max(0, total - used);
            decimal Perc(long v) => Math.Round(v * 100m / total, 2);
            return Api.Ok(1, "OK", new
            {
                Free = available, FreeAllocatedTotal = free, RewardedAllocatedTotal = rewarded, UsedAllocatedTotal = used,
                UsedFreeAllocated = usedFree, UsedRewardedAllocated = usedRewarded, TotalAllocated = total, FreePerc = Perc(available),
                FreeAllocatedPerc = Perc(free), RewardedPerc = Perc(rewarded), UsedPerc = Perc(used),
                UsedFreeAllocatedPerc = Perc(usedFree), UsedRewardedAllocatedPerc = Perc(usedRewarded)
            });
        });

        // No billing here: every account is at its level without a subscription; on hold only as the account says.
        app.MapUser(s, "/Subscription/GetInfo", (r, u, ctx) => Results.Json(new
        {
            RETCODE = 1, RETCODE_CONSTANT = "OK", LEVEL = u.Level, HAS_SUBSCRIPTION = false, STATUS_NAME = (string?)null,
            IN_GRACE = false, CAN_CANCEL = false, ON_HOLD = u.OnHold
        }));
    }

    // ---------------- helpers ----------------

    static async Task<Thumb> ReadThumb(MultipartSection section)
    {
        using var data = new MemoryStream();
        await section.Body.CopyToAsync(data);
        int.TryParse(section.Headers?.GetValueOrDefault("X-Width").ToString(), out var width);
        int.TryParse(section.Headers?.GetValueOrDefault("X-Height").ToString(), out var height);
        return new Thumb(data.ToArray(), width, height, section.ContentType ?? "image/webp");
    }

    /// <summary>Count, share and bytes of each group of files (by category, or by extension within a category).</summary>
    static List<Dictionary<string, object>> Shares(List<Content> files, string keyName, Func<Content, string> key) =>
        files.GroupBy(key).Select(g => new Dictionary<string, object>
        {
            [keyName] = g.Key, ["AbsoluteValue"] = (long)g.Count(), ["PercentageValue"] = Math.Round(g.Count() * 100m / files.Count, 2),
            ["TotalWeight"] = g.Sum(c => c.Blob.Length)
        }).ToList();

    static Content? Owned(Store s, User u, string? id) => s.Contents.FirstOrDefault(c => c.Id == id && c.OwnerId == u.Id);

    static List<string> List(string? text) =>
        (text ?? "").Split([' ', ','], StringSplitOptions.RemoveEmptyEntries).Select(x => x.ToLowerInvariant()).ToList();

    /// <summary>User tags from the words given; automatic tags from the file name, extension and category.</summary>
    static void SetTags(Content c, string userWords)
    {
        var user = List(userWords).Distinct().ToList();
        var auto = Words.Split(Path.GetFileNameWithoutExtension(c.Name)).Append(c.Extension).Append(c.Category.ToLowerInvariant())
            .Where(w => w.Length > 0 && !user.Contains(w)).Distinct();
        c.Tags = [.. user.Select(w => new Tag(Guid.NewGuid().ToString(), w, false)), .. auto.Select(w => new Tag(Guid.NewGuid().ToString(), w, true))];
    }

    static void Stored(Store s, User u, Content c)
    {
        s.Contents.Add(c);
        s.Activities.Add(new Activity(u.Id, "UPLOAD", DateTime.Now, c.Category, c.Blob.Length, [.. c.Tags.Select(t => t.Word)]));
        if (s.Used(u) * 10 >= Store.TotalAllocated(u) * 9)
            s.AddAlert(u, "Your storage space is over 90% full.", 1);
    }

    /// <summary>Whole seconds of ExtendedMetadata.Duration (a TimeSpan text) in the uploaded metadata.</summary>
    static int? Duration(Content c)
    {
        try
        {
            using var doc = JsonDocument.Parse(c.Metadata ?? "");
            if (doc.RootElement.TryGetProperty("ExtendedMetadata", out var ext) && ext.TryGetProperty("Duration", out var d)
                && TimeSpan.TryParse(d.ToString(), CultureInfo.InvariantCulture, out var span))
                return (int)span.TotalSeconds;
        }
        catch (JsonException) { }
        return null;
    }

    static object ContentInfo(Content c, int score)
    {
        var duration = Duration(c);
        return new
        {
            IdContent = c.Id, c.Name, c.Extension, c.Category, c.Blob.Length, Duration = duration, c.UploadDate, Score = score,
            Mime = c.Mime, c.Metadata, TinyData = c.Tiny?.Data, TinyWidth = c.Tiny?.Width, TinyHeight = c.Tiny?.Height,
            PreviewDuration = (decimal?)duration,
            PreviewType = c.Mime.StartsWith("image/") ? (byte?)1 : c.Mime.StartsWith("video/") ? (byte?)2 : c.Mime.StartsWith("audio/") ? (byte?)3 : null
        };
    }

    /// <summary>
    /// The period a statistics request names (local time, as the client reckons it) and the bucket of each
    /// moment: YEAR by month, QUARTER by month, MONTH by day, WEEK (ISO) by day, DAY by hour; none = all time by month.
    /// </summary>
    static (DateTime From, DateTime To, Func<DateTime, DateTime> Bucket)? Window(Req r)
    {
        Func<DateTime, DateTime> byMonth = d => new DateTime(d.Year, d.Month, 1), byDay = d => d.Date, byHour = d => d.Date.AddHours(d.Hour);
        int value = r.PeriodValue ?? 0, year = r.Year ?? DateTime.Now.Year;
        try
        {
            switch ((r.PeriodType ?? "").ToUpperInvariant())
            {
                case "YEAR": var y = new DateTime(value > 0 ? value : year, 1, 1); return (y, y.AddYears(1), byMonth);
                case "QUARTER": var q = new DateTime(year, (value - 1) * 3 + 1, 1); return (q, q.AddMonths(3), byMonth);
                case "MONTH": var m = new DateTime(year, value, 1); return (m, m.AddMonths(1), byDay);
                case "WEEK": var w = ISOWeek.ToDateTime(year, value, DayOfWeek.Monday); return (w, w.AddDays(7), byDay);
                case "DAY": var d = new DateTime(year, r.Month ?? DateTime.Now.Month, value); return (d, d.AddDays(1), byHour);
                default: return (DateTime.MinValue, DateTime.MaxValue, byMonth);
            }
        }
        catch (ArgumentOutOfRangeException)
        {
            return null;
        }
    }
}

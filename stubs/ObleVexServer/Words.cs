// The replacement for the app's server: its tag extraction and search-query extraction, which are
// language models on the real server and here a plain reading of the words of the text.
using System.Globalization;
using System.Text.RegularExpressions;

namespace ObleVexServer;

public static class Words
{
    static readonly HashSet<string> StopWords =
    [
        // en
        "the", "and", "or", "of", "to", "in", "on", "at", "for", "with", "from", "by", "my", "me", "is", "are", "was", "this", "that",
        "these", "those", "it", "an", "all", "show", "find", "search", "files", "file", "please", "some", "about", "last", "week", "month", "year",
        // it
        "il", "lo", "la", "le", "gli", "di", "da", "del", "della", "dei", "delle", "che", "con", "per", "mio", "mia", "miei", "mie", "un", "una", "uno", "ed", "nel", "nella",
        // fr
        "les", "des", "du", "de", "et", "ou", "au", "aux", "mon", "ma", "mes", "une", "pour", "avec", "dans", "sur",
        // es
        "el", "los", "las", "del", "y", "con", "para", "mis", "unos", "unas", "en",
        // de
        "der", "die", "das", "und", "oder", "mit", "von", "für", "ein", "eine", "meine", "mein", "im", "am",
    ];

    static readonly string[] TodayWords = ["today", "oggi", "aujourd'hui", "hoy", "heute", "hoje", "vandaag"];
    static readonly string[] YesterdayWords = ["yesterday", "ieri", "hier", "ayer", "gestern", "ontem", "gisteren"];
    static readonly string[] MonthCultures = ["en", "it", "fr", "es", "de", "pt", "nl"];

    static List<string> Tokens(string? text) =>
        Regex.Split((text ?? "").ToLowerInvariant(), @"[^\p{L}\p{N}']+").Where(t => t.Length > 0).ToList();

    /// <summary>The distinct words of a text, less stop words, one-letter words and numbers other than years.</summary>
    public static List<string> Split(string? text) =>
        Tokens(text).Select(t => t.Trim('\''))
            .Where(t => t.Length >= 2 && !StopWords.Contains(t) && (!t.All(char.IsDigit) || t.Length == 4))
            .Distinct().ToList();

    /// <summary>
    /// A search query (the client's SearchQueryData) from a sentence: words that are the user's stored
    /// extensions, words that are stored tags (file-name words included), a word found inside a stored
    /// name, and the dates it can read. Null when nothing was recognised.
    /// </summary>
    public static object? SearchQuery(string text, DateTime today, List<Content> contents)
    {
        DateTime? from = null, to = null;
        var lower = text.ToLowerInvariant();

        // Dates written out: 2025-03-01, 01/03/2025.
        var iso = Regex.Match(lower, @"\b(\d{4})-(\d{2})-(\d{2})\b");
        var dmy = Regex.Match(lower, @"\b(\d{1,2})/(\d{1,2})/(\d{4})\b");
        if (iso.Success && DateTime.TryParseExact(iso.Value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d1))
            (from, to) = (d1, d1);
        else if (dmy.Success && DateTime.TryParseExact(dmy.Value, "d/M/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d2))
            (from, to) = (d2, d2);
        lower = lower.Replace(iso.Value.Length > 0 ? iso.Value : "\0", " ").Replace(dmy.Value.Length > 0 ? dmy.Value : "\0", " ");

        var tokens = Tokens(lower);
        var used = new HashSet<string>();
        void Span(DateTime a, DateTime b, params string[] words) { (from, to) = (a, b); used.UnionWith(words); }
        var monday = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
        var firstOfMonth = new DateTime(today.Year, today.Month, 1);

        for (int i = 0; i < tokens.Count && from is null; i++)
        {
            var w = tokens[i];
            var next = i + 1 < tokens.Count ? tokens[i + 1] : "";
            if (TodayWords.Contains(w)) Span(today, today, w);
            else if (YesterdayWords.Contains(w)) Span(today.AddDays(-1), today.AddDays(-1), w);
            else if (w is "last" or "this" && next is "week" or "month" or "year")
            {
                var last = w == "last";
                if (next == "week") Span(last ? monday.AddDays(-7) : monday, last ? monday.AddDays(-1) : today, w, next);
                else if (next == "month") Span(last ? firstOfMonth.AddMonths(-1) : firstOfMonth, last ? firstOfMonth.AddDays(-1) : today, w, next);
                else Span(new DateTime(today.Year - (last ? 1 : 0), 1, 1), last ? new DateTime(today.Year - 1, 12, 31) : today, w, next);
            }
            else if (Month(w) is int month)
            {
                var year = int.TryParse(next, out var y) && next.Length == 4 ? y : today.Year;
                var start = new DateTime(year, month, 1);
                Span(start, start.AddMonths(1).AddDays(-1), w, next);
            }
            else if (w.Length == 4 && int.TryParse(w, out var yearOnly) && yearOnly is >= 1900 and <= 2100)
                Span(new DateTime(yearOnly, 1, 1), new DateTime(yearOnly, 12, 31), w);
        }

        var extensions = contents.Select(c => c.Extension).Where(e => e.Length > 0).ToHashSet();
        var tags = contents.SelectMany(c => c.Tags).Select(t => t.Word).ToHashSet();
        List<string> foundExtensions = [], foundTags = [];
        string? nameContains = null;
        foreach (var w in Split(lower).Where(w => !used.Contains(w)))
        {
            if (extensions.Contains(w.TrimStart('.'))) foundExtensions.Add(w.TrimStart('.'));
            else if (tags.Contains(w)) foundTags.Add(w);
            else if (nameContains is null && contents.Any(c => c.Name.Contains(w, StringComparison.OrdinalIgnoreCase))) nameContains = w;
        }

        if (from is null && foundExtensions.Count == 0 && foundTags.Count == 0 && nameContains is null) return null;
        return new
        {
            NameContains = nameContains, Tags = foundTags, DateFrom = from?.ToString("yyyy-MM-dd"), DateTo = to?.ToString("yyyy-MM-dd"),
            Extensions = foundExtensions
        };
    }

    static int? Month(string word)
    {
        foreach (var culture in MonthCultures)
        {
            var names = CultureInfo.GetCultureInfo(culture).DateTimeFormat.MonthNames;
            for (int m = 0; m < 12; m++)
                if (names[m].Length > 0 && string.Equals(names[m], word, StringComparison.OrdinalIgnoreCase)) return m + 1;
        }
        return null;
    }
}

/*
 * Drives a statistics screen that charts upload and download counts over five time grains: year,
 * quarter, month, week (ISO) and day. Each grain keeps its own selected period, and the fetched
 * chart rows are cached under a key built from the grain and that period. LoadTrendsAsync resets
 * every grain to the current period, clears the cache, fetches all five grains in parallel, and
 * shows the selected one. Switching grain only reads the cache. The picker copies the grain's
 * period into the picker fields, narrows the choices to the span from session creation to now, and
 * on apply fetches any period not already cached.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Languages;
using ObleVex.Core.Models.Requests;
using ObleVex.Core.Models.Responses;
using ObleVex.Core.Services;
using LannoTro.Services;
using LannoTro.ViewModels.Components;

namespace LannoTro.ViewModels;

public partial class TrendsStatisticsViewModel : ObservableObject
{
    /// <summary>
    /// Context tag passed to Tracer for every error logged here.
    /// </summary>
    private const string LogCtx = "TrendsStatisticsViewModel";

    private readonly IAlertService _alertService;
    private readonly ISessionService _sessionService;
    private readonly IStatisticsService _statisticsService;
    private readonly INavigationChromeService _navigationChromeService;
    private readonly IServiceErrorHandler _errorHandler;

    /// <summary>
    /// Guards LoadTrendsAsync against reentry; it is also exposed for binding.
    /// </summary>
    [ObservableProperty] private bool isBusy;
    [ObservableProperty] private bool isDataReady;

    /// <summary>
    /// Only one of these five flags is true at a time after SelectSlot runs. CurrentGrain reads
    /// them in a fixed order, and Year is the default.
    /// </summary>
    [ObservableProperty] private bool isYearSelected = true;
    [ObservableProperty] private bool isQuarterSelected;
    [ObservableProperty] private bool isMonthSelected;
    [ObservableProperty] private bool isWeekSelected;
    [ObservableProperty] private bool isDaySelected;
    [ObservableProperty] private bool showCompactPills;

    [ObservableProperty] private string periodLabel = string.Empty;

    /// <summary>
    /// Period currently shown for each grain. These values feed BuildCacheKey and
    /// FetchAndBuildAsync, so changing one changes which cache entry is read. Week values follow
    /// ISO numbering, so WeekGrainYear is the ISO year and can differ from the calendar year near
    /// January.
    /// </summary>
    [ObservableProperty] private int yearGrainYear;
    [ObservableProperty] private int quarterGrainYear;
    [ObservableProperty] private int quarterGrainQuarter;
    [ObservableProperty] private int monthGrainYear;
    [ObservableProperty] private int monthGrainMonth;
    [ObservableProperty] private int weekGrainYear;
    [ObservableProperty] private int weekGrainWeek;
    [ObservableProperty] private DateTime dayGrainDate;

    /// <summary>
    /// IsApplyingPicker blocks a second apply while a fetch is still pending.
    /// </summary>
    [ObservableProperty] private bool isPickerOpen;
    [ObservableProperty] private bool isApplyingPicker;

    /// <summary>
    /// Working copy edited by the picker UI. It reaches the grain fields only when ApplyPicker
    /// runs.
    /// </summary>
    [ObservableProperty] private string pickerTitle = string.Empty;
    [ObservableProperty] private int pickerYear;
    [ObservableProperty] private int pickerQuarter;
    [ObservableProperty] private int pickerMonth;
    [ObservableProperty] private int pickerWeek;
    [ObservableProperty] private string pickerWeekRangeLabel = string.Empty;
    [ObservableProperty] private DateTime pickerDate;

    /// <summary>
    /// Years from the session creation year up to the current year, newest first.
    /// </summary>
    public List<int> AvailableYears { get; }
    /// <summary>
    /// Bounds for the day picker: the session creation date through today.
    /// </summary>
    public DateTime MinSelectableDate => _sessionService.Creation.Date;
    public DateTime MaxSelectableDate => DateTime.Today;

    /// <summary>
    /// Keyed by BuildCacheKey, for example "quarter|&lt;year&gt;|2". It holds the chart rows and
    /// the period label for each grain and period loaded in this session. It is emptied on every
    /// LoadTrendsAsync.
    /// </summary>
    private readonly Dictionary<string, (List<(string Label, float Uploads, float Downloads)> Entries, string Period)> _cache = new();

    public LineChartCardViewModel LineChartCard { get; } = new();

    /// <summary>
    /// Picker choice lists. The Recompute methods replace each one with a fresh list and raise
    /// PropertyChanged by hand, because these are plain properties.
    /// </summary>
    public List<int> AvailableQuarters { get; private set; } = new() { 1, 2, 3, 4 };
    public List<int> AvailableMonths { get; private set; } = Enumerable.Range(1, 12).ToList();
    public List<int> AvailableWeeks { get; private set; } = Enumerable.Range(1, 53).ToList();

    public TrendsStatisticsViewModel(
        IAlertService alertService,
        ISessionService sessionService,
        IStatisticsService statisticsService,
        INavigationChromeService navigationChromeService,
        IServiceErrorHandler errorHandler)
    {
        _alertService = alertService;
        _sessionService = sessionService;
        _statisticsService = statisticsService;
        _navigationChromeService = navigationChromeService;
        _errorHandler = errorHandler;

        // Incialitza l'estat de xips igual que _navigationChromeService
        ShowCompactPills = _navigationChromeService.ShowBottomBar;

        int minYear = _sessionService.Creation.Year;
        int maxYear = DateTime.Now.Year;
        // Math.Max keeps at least one year even when the creation year is later than the clock's
        // year. For creation year Y and current year Y+3, the list is Y+3, Y+2, Y+1, Y.
        AvailableYears = Enumerable.Range(minYear, Math.Max(1, maxYear - minYear + 1))
            .Reverse()
            .ToList();

        // The chart's series captions are set once here and are not changed by any later load.
        LineChartCard.UploadLabel = Language.UI_TrendUploadLabelText;
        LineChartCard.DownloadLabel = Language.UI_TrendDownloadLabelText;
    }

    /// <summary>
    /// Resyncs first, because the chrome may have changed while detached. Each attach should be
    /// paired with a DetachChromeListener call, or the handler stays subscribed and is added again
    /// on the next attach.
    /// </summary>
    public void AttachChromeListener()
    {
        ShowCompactPills = _navigationChromeService.ShowBottomBar;
        _navigationChromeService.ChromeChanged += OnChromeChanged;
    }

    public void DetachChromeListener()
    {
        _navigationChromeService.ChromeChanged -= OnChromeChanged;
    }

    private void OnChromeChanged()
    {
        ShowCompactPills = _navigationChromeService.ShowBottomBar;
    }

    /// <summary>
    /// Full reload: every grain goes back to the period containing now, and all five are fetched
    /// again. A call made while IsBusy is true returns at once without doing anything.
    /// </summary>
    public async Task LoadTrendsAsync()
    {
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            IsDataReady = false;
            // Cleared before refetching so that no stale rows from an earlier session survive
            // under the current keys.
            _cache.Clear();

            var now = DateTime.Now;
            YearGrainYear = now.Year;
            QuarterGrainYear = now.Year;
            QuarterGrainQuarter = GetCurrentQuarter(now);
            MonthGrainYear = now.Year;
            MonthGrainMonth = now.Month;
            WeekGrainYear = ISOWeek.GetYear(now);
            WeekGrainWeek = GetIsoWeekNumber(now);
            DayGrainDate = now.Date;

            // The five fetches run concurrently. Each writes to a different cache key, and a grain
            // whose fetch fails is simply left out of the cache.
            await Task.WhenAll(
                PreloadGrainAsync("year"),
                PreloadGrainAsync("quarter"),
                PreloadGrainAsync("month"),
                PreloadGrainAsync("week"),
                PreloadGrainAsync("day"));

            // Shows whichever grain is selected now, which may be one the user switched to during
            // the load.
            ApplyFromCache(CurrentGrain());
            IsDataReady = true;
        }
        catch (Exception ex)
        {
            Tracer.Log(LogLevel.Error, LogCategory.View, LogCtx, $"Error loading trends: {ex.Message}");
            await _alertService.ShowErrorSnackbar(Language.UI_ErrorServerText);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Caches the result under the key for the grain's current period. A failed fetch (null
    /// entries) leaves no entry, so ApplyFromCache later shows an empty chart for that grain.
    /// </summary>
    private async Task PreloadGrainAsync(string grain)
    {
        var (entries, period) = await FetchAndBuildAsync(grain);
        if (entries != null)
            _cache[BuildCacheKey(grain)] = (entries, period);
    }

    private void ApplyFromCache(string grain)
    {
        // Nothing loaded for this grain: an empty chart, not the previous grain's.
        if (!_cache.TryGetValue(BuildCacheKey(grain), out var data))
            data = (new(), string.Empty);
        LineChartCard.SetEntries(data.Entries);
        PeriodLabel = data.Period;
    }

    /// <summary>
    /// Index 0 to 4 maps to year, quarter, month, week, day. Any other index clears all five flags,
    /// and CurrentGrain then falls back to "year".
    /// </summary>
    private void SelectSlot(int index)
    {
        IsYearSelected = index == 0;
        IsQuarterSelected = index == 1;
        IsMonthSelected = index == 2;
        IsWeekSelected = index == 3;
        IsDaySelected = index == 4;
        ApplyFromCache(CurrentGrain());
    }

    [RelayCommand]
    private void SelectYear() => SelectSlot(0);

    [RelayCommand]
    private void SelectQuarter() => SelectSlot(1);

    [RelayCommand]
    private void SelectMonth() => SelectSlot(2);

    [RelayCommand]
    private void SelectWeek() => SelectSlot(3);

    [RelayCommand]
    private void SelectDay() => SelectSlot(4);

    /// <summary>
    /// Derives the grain name from the selection flags. The returned string drives the picker
    /// switches, the cache key and the request type.
    /// </summary>
    private string CurrentGrain()
    {
        if (IsQuarterSelected) return "quarter";
        if (IsMonthSelected) return "month";
        if (IsWeekSelected) return "week";
        if (IsDaySelected) return "day";
        return "year";
    }

    /// <summary>
    /// Seeds the picker from the grain's shown period, falling back to the current period when the
    /// field is still 0 (no load yet). PickerYear is set before the sub-period. Its change handler
    /// may recompute lists against the old sub-period, so each case calls its Recompute again
    /// afterwards to clamp the newly set value.
    /// </summary>
    [RelayCommand]
    private void OpenPicker()
    {
        string grain = CurrentGrain();
        switch (grain)
        {
            case "year":
                PickerTitle = Language.UI_TrendPickerTitleYearText;
                PickerYear = YearGrainYear > 0 ? YearGrainYear : DateTime.Now.Year;
                break;
            case "quarter":
                PickerTitle = Language.UI_TrendPickerTitleQuarterText;
                PickerYear = QuarterGrainYear > 0 ? QuarterGrainYear : DateTime.Now.Year;
                PickerQuarter = QuarterGrainQuarter > 0 ? QuarterGrainQuarter : GetCurrentQuarter(DateTime.Now);
                RecomputeAvailableQuarters();
                break;
            case "month":
                PickerTitle = Language.UI_TrendPickerTitleMonthText;
                PickerYear = MonthGrainYear > 0 ? MonthGrainYear : DateTime.Now.Year;
                PickerMonth = MonthGrainMonth > 0 ? MonthGrainMonth : DateTime.Now.Month;
                RecomputeAvailableMonths();
                break;
            case "week":
                PickerTitle = Language.UI_TrendPickerTitleWeekText;
                PickerYear = WeekGrainYear > 0 ? WeekGrainYear : ISOWeek.GetYear(DateTime.Now);
                PickerWeek = WeekGrainWeek > 0 ? WeekGrainWeek : GetIsoWeekNumber(DateTime.Now);
                RecomputeAvailableWeeks();
                // Called explicitly because OnPickerWeekChanged fires only when the value actually
                // changes.
                RecomputeWeekRangeLabel();
                break;
            case "day":
                PickerTitle = Language.UI_TrendPickerTitleDayText;
                // default(DateTime) means no load has set the day yet.
                PickerDate = DayGrainDate == default ? DateTime.Today : DayGrainDate;
                break;
        }
        IsPickerOpen = true;
    }

    [RelayCommand]
    private void ClosePicker() => IsPickerOpen = false;

    /// <summary>
    /// Commits the picker into the current grain's period fields, then serves the chart from the
    /// cache or fetches it. On a failed fetch the picker stays open.
    /// </summary>
    [RelayCommand]
    private async Task ApplyPicker()
    {
        if (IsApplyingPicker) return;
        IsApplyingPicker = true;
        // Snapshot of every period field, so that a failed fetch can put back exactly what is on
        // screen. The cache key and the label then still match the chart.
        var shownPeriods = (YearGrainYear, QuarterGrainYear, QuarterGrainQuarter, MonthGrainYear, MonthGrainMonth, WeekGrainYear, WeekGrainWeek, DayGrainDate);
        try
        {
            string grain = CurrentGrain();
            switch (grain)
            {
                case "year":
                    YearGrainYear = PickerYear;
                    break;
                case "quarter":
                    QuarterGrainYear = PickerYear;
                    QuarterGrainQuarter = PickerQuarter;
                    break;
                case "month":
                    MonthGrainYear = PickerYear;
                    MonthGrainMonth = PickerMonth;
                    break;
                case "week":
                    WeekGrainYear = PickerYear;
                    WeekGrainWeek = PickerWeek;
                    break;
                case "day":
                    DayGrainDate = PickerDate.Date;
                    break;
            }

            // The key is built after the grain fields are updated, so it names the newly chosen
            // period.
            string key = BuildCacheKey(grain);
            if (!_cache.TryGetValue(key, out var data))
            {
                var (entries, period) = await FetchAndBuildAsync(grain);
                if (entries == null)
                {
                    // The grain keeps the period still on show.
                    (YearGrainYear, QuarterGrainYear, QuarterGrainQuarter, MonthGrainYear, MonthGrainMonth, WeekGrainYear, WeekGrainWeek, DayGrainDate) = shownPeriods;
                    await _alertService.ShowErrorSnackbar(Language.UI_ErrorServerText);
                    return;
                }
                data = (entries, period);
                _cache[key] = data;
            }

            LineChartCard.SetEntries(data.Entries);
            PeriodLabel = data.Period;
            IsPickerOpen = false;
        }
        catch (Exception ex)
        {
            Tracer.Log(LogLevel.Error, LogCategory.View, LogCtx, $"Error applying picker: {ex.Message}");
            await _alertService.ShowErrorSnackbar(Language.UI_ErrorServerText);
        }
        finally
        {
            IsApplyingPicker = false;
        }
    }

    /// <summary>
    /// Quarters from the creation quarter (only in the creation year) to the current quarter (only
    /// in the current year). For example, creation in Q3 of the current year while it is now Q4
    /// gives [3, 4]. Math.Max guarantees one entry, and a picker value outside the list snaps to
    /// its first element.
    /// </summary>
    private void RecomputeAvailableQuarters()
    {
        int firstQ = 1;
        int lastQ = 4;
        if (PickerYear == _sessionService.Creation.Year)
            firstQ = GetCurrentQuarter(_sessionService.Creation);
        if (PickerYear == DateTime.Now.Year)
            lastQ = GetCurrentQuarter(DateTime.Now);

        AvailableQuarters = Enumerable.Range(firstQ, Math.Max(1, lastQ - firstQ + 1)).ToList();
        OnPropertyChanged(nameof(AvailableQuarters));
        if (!AvailableQuarters.Contains(PickerQuarter))
            PickerQuarter = AvailableQuarters[0];
    }

    /// <summary>
    /// Same narrowing by month. In the creation year the list starts at the creation month, and in
    /// the current year it ends at the current month.
    /// </summary>
    private void RecomputeAvailableMonths()
    {
        int firstM = 1;
        int lastM = 12;
        if (PickerYear == _sessionService.Creation.Year)
            firstM = _sessionService.Creation.Month;
        if (PickerYear == DateTime.Now.Year)
            lastM = DateTime.Now.Month;

        AvailableMonths = Enumerable.Range(firstM, Math.Max(1, lastM - firstM + 1)).ToList();
        OnPropertyChanged(nameof(AvailableMonths));
        if (!AvailableMonths.Contains(PickerMonth))
            PickerMonth = AvailableMonths[0];
    }

    /// <summary>
    /// Weeks are bounded by ISO weeks: 52 or 53 per ISO year, and creation and now are compared by
    /// ISO year, not calendar year. A week outside the new range, such as 53 after moving to a
    /// 52-week year, resets to the first available week.
    /// </summary>
    private void RecomputeAvailableWeeks()
    {
        int firstW = 1;
        int lastW = ISOWeek.GetWeeksInYear(PickerYear);
        if (PickerYear == ISOWeek.GetYear(_sessionService.Creation))
            firstW = GetIsoWeekNumber(_sessionService.Creation);
        if (PickerYear == ISOWeek.GetYear(DateTime.Now))
            lastW = GetIsoWeekNumber(DateTime.Now);

        AvailableWeeks = Enumerable.Range(firstW, Math.Max(1, lastW - firstW + 1)).ToList();
        OnPropertyChanged(nameof(AvailableWeeks));
        if (!AvailableWeeks.Contains(PickerWeek))
            PickerWeek = AvailableWeeks[0];
    }

    /// <summary>
    /// Builds the Monday–Sunday span of the picked ISO week. When both ends fall in one month, only
    /// the end carries month and year. When the week crosses a month boundary, both ends get an
    /// abbreviated month.
    /// </summary>
    private void RecomputeWeekRangeLabel()
    {
        try
        {
            var monday = ISOWeek.ToDateTime(PickerYear, PickerWeek, DayOfWeek.Monday);
            var sunday = monday.AddDays(6);
            PickerWeekRangeLabel = monday.Month == sunday.Month
                ? $"{monday:dd} – {sunday:dd MMMM yyyy}"
                : $"{monday:dd MMM} – {sunday:dd MMM yyyy}";
        }
        catch
        {
            PickerWeekRangeLabel = string.Empty;
        }
    }

    /// <summary>
    /// Any year change can shrink the allowed quarters, months and weeks, so all three lists are
    /// rebuilt and the week label redrawn.
    /// </summary>
    partial void OnPickerYearChanged(int value)
    {
        RecomputeAvailableQuarters();
        RecomputeAvailableMonths();
        RecomputeAvailableWeeks();
        RecomputeWeekRangeLabel();
    }

    partial void OnPickerWeekChanged(int value) => RecomputeWeekRangeLabel();

    /// <summary>
    /// Reads the grain's current period fields, so the key always tracks what those fields hold at
    /// call time. An unknown grain yields an empty string.
    /// </summary>
    private string BuildCacheKey(string grain) => grain switch
    {
        "year" => $"year|{YearGrainYear}",
        "quarter" => $"quarter|{QuarterGrainYear}|{QuarterGrainQuarter}",
        "month" => $"month|{MonthGrainYear}|{MonthGrainMonth}",
        "week" => $"week|{WeekGrainYear}|{WeekGrainWeek}",
        "day" => $"day|{DayGrainDate:yyyyMMdd}",
        _ => string.Empty,
    };

    /// <summary>
    /// Returns (null, empty) for any failure: a handled technical error, a non-OK return code, or
    /// an exception, all of which are swallowed here. Callers treat null entries as "do not cache".
    /// </summary>
    private async Task<(List<(string Label, float Uploads, float Downloads)> Entries, string Period)> FetchAndBuildAsync(string grain)
    {
        try
        {
            switch (grain)
            {
                case "year":
                {
                    // The YEAR request carries the year as its period value and no separate year.
                    // The other grains pass the sub-period (quarter, month, ISO week or day of
                    // month) as the value, with the year, and for DAY also the month.
                    var raw = await FetchTrendDataAsync("YEAR", YearGrainYear, null, null);
                    if (raw == null) return (null, string.Empty);
                    return (BuildYearAxis(raw), $"{YearGrainYear}");
                }
                case "quarter":
                {
                    var raw = await FetchTrendDataAsync("QUARTER", QuarterGrainQuarter, QuarterGrainYear, null);
                    if (raw == null) return (null, string.Empty);
                    return (BuildQuarterAxis(QuarterGrainQuarter, raw), $"{Language.UI_TrendQuarterLabelText} {QuarterGrainQuarter} - {QuarterGrainYear}");
                }
                case "month":
                {
                    var raw = await FetchTrendDataAsync("MONTH", MonthGrainMonth, MonthGrainYear, null);
                    if (raw == null) return (null, string.Empty);
                    return (BuildMonthAxis(MonthGrainYear, MonthGrainMonth, raw), new DateTime(MonthGrainYear, MonthGrainMonth, 1).ToString("MMMM yyyy"));
                }
                case "week":
                {
                    var raw = await FetchTrendDataAsync("WEEK", WeekGrainWeek, WeekGrainYear, null);
                    if (raw == null) return (null, string.Empty);
                    return (BuildWeekAxis(WeekGrainYear, WeekGrainWeek, raw), $"{Language.UI_TrendWeekLabelText} {WeekGrainWeek} - {WeekGrainYear}");
                }
                case "day":
                {
                    var raw = await FetchTrendDataAsync("DAY", DayGrainDate.Day, DayGrainDate.Year, DayGrainDate.Month);
                    if (raw == null) return (null, string.Empty);
                    return (BuildHourAxis(raw), DayGrainDate.ToString("dd MMMM yyyy"));
                }
            }
        }
        catch
        {
            /* caller handles null */
        }

        return (null, string.Empty);
    }
    
    /// <summary>
    /// Seeds all 12 months with zero, so months without activity still plot. Rows with a month
    /// outside 1–12, or with an activity type other than UPLOAD or DOWNLOAD, are ignored. Labels
    /// are two-digit months, "01" to "12".
    /// </summary>
    private List<(string Label, float Uploads, float Downloads)> BuildYearAxis(List<ActivityTrend> rawData)
    {
        var dict = new Dictionary<int, TrendDataValue>();
        for (int i = 1; i <= 12; i++) dict.Add(i, new TrendDataValue());

        foreach (var item in rawData)
        {
            if (dict.TryGetValue(item.Month, out var m))
            {
                if (item.ActivityType == "UPLOAD") m.Uploads += item.ActivityCounter;
                else if (item.ActivityType == "DOWNLOAD") m.Downloads += item.ActivityCounter;
            }
        }

        return dict.OrderBy(kvp => kvp.Key)
            .Select(kvp => ($"{kvp.Key:D2}", (float)kvp.Value.Uploads, (float)kvp.Value.Downloads))
            .ToList();
    }

    private List<(string Label, float Uploads, float Downloads)> BuildQuarterAxis(int quarter, List<ActivityTrend> rawData)
    {
        // Quarter 2 gives startMonth (2-1)*3+1 = 4, so the buckets are months 4, 5 and 6, labelled
        // "04", "05", "06".
        int startMonth = ((quarter - 1) * 3) + 1;
        var months = new int[] { startMonth, startMonth + 1, startMonth + 2 };
        var dict = new Dictionary<int, TrendDataValue>();
        foreach (var m in months) dict.Add(m, new TrendDataValue());

        foreach (var item in rawData)
        {
            if (dict.TryGetValue(item.Month, out var m))
            {
                if (item.ActivityType == "UPLOAD") m.Uploads += item.ActivityCounter;
                else if (item.ActivityType == "DOWNLOAD") m.Downloads += item.ActivityCounter;
            }
        }

        return dict.OrderBy(kvp => kvp.Key)
            .Select(kvp => ($"{kvp.Key:D2}", (float)kvp.Value.Uploads, (float)kvp.Value.Downloads))
            .ToList();
    }

    /// <summary>
    /// One bucket per day of the chosen month, so a 28-day February gives 28 points. Rows are
    /// matched on the day number alone. Keys are inserted in day order and returned without
    /// sorting.
    /// </summary>
    private List<(string Label, float Uploads, float Downloads)> BuildMonthAxis(int year, int month, List<ActivityTrend> rawData)
    {
        int daysInMonth = DateTime.DaysInMonth(year, month);
        var dict = new Dictionary<string, TrendDataValue>();
        for (int d = 1; d <= daysInMonth; d++) dict.Add($"{d:D2}", new TrendDataValue());

        foreach (var item in rawData)
        {
            var key = $"{item.Day:D2}";
            if (dict.TryGetValue(key, out var m))
            {
                if (item.ActivityType == "UPLOAD") m.Uploads += item.ActivityCounter;
                else if (item.ActivityType == "DOWNLOAD") m.Downloads += item.ActivityCounter;
            }
        }

        return dict.Select(kvp => (kvp.Key, (float)kvp.Value.Uploads, (float)kvp.Value.Downloads)).ToList();
    }

    /// <summary>
    /// Seven buckets from the ISO week's Monday, keyed by full date, so a week spanning two months
    /// or years still matches each row to the right day. The DateTime constructor throws on an
    /// invalid year, month or day in a row; that exception ends in FetchAndBuildAsync's catch and
    /// yields null.
    /// </summary>
    private List<(string Label, float Uploads, float Downloads)> BuildWeekAxis(int year, int week, List<ActivityTrend> rawData)
    {
        var firstDayOfWeek = ISOWeek.ToDateTime(year, week, DayOfWeek.Monday);
        var days = new DateTime[7];
        for (int i = 0; i < 7; i++) days[i] = firstDayOfWeek.AddDays(i).Date;

        var dict = new Dictionary<DateTime, TrendDataValue>();
        foreach (var day in days) dict.Add(day, new TrendDataValue());

        foreach (var item in rawData)
        {
            var itemDate = new DateTime(item.Year, item.Month, item.Day);
            if (dict.TryGetValue(itemDate, out var m))
            {
                if (item.ActivityType == "UPLOAD") m.Uploads += item.ActivityCounter;
                else if (item.ActivityType == "DOWNLOAD") m.Downloads += item.ActivityCounter;
            }
        }

        return dict.OrderBy(kvp => kvp.Key)
            .Select(kvp => (kvp.Key.ToString("dd/MM"), (float)kvp.Value.Uploads, (float)kvp.Value.Downloads))
            .ToList();
    }

    /// <summary>
    /// Twenty-four hourly buckets, "00:00" to "23:00". Rows are matched on their Hour field, and
    /// any hour outside 0–23 is dropped.
    /// </summary>
    private List<(string Label, float Uploads, float Downloads)> BuildHourAxis(List<ActivityTrend> rawData)
    {
        var dict = new Dictionary<string, TrendDataValue>();
        for (int h = 0; h < 24; h++) dict.Add($"{h:D2}:00", new TrendDataValue());

        foreach (var item in rawData)
        {
            var key = $"{item.Hour:D2}:00";
            if (dict.TryGetValue(key, out var m))
            {
                if (item.ActivityType == "UPLOAD") m.Uploads += item.ActivityCounter;
                else if (item.ActivityType == "DOWNLOAD") m.Downloads += item.ActivityCounter;
            }
        }

        return dict.Select(kvp => (kvp.Key, (float)kvp.Value.Uploads, (float)kvp.Value.Downloads)).ToList();
    }

    /// <summary>
    /// Builds the request for the current session's user. Returns null when the error handler
    /// reports that it dealt with a technical error, or when the call is not OPERATION_OK or has no
    /// data. An empty list is returned as is, and the axis builders then produce an all-zero chart.
    /// </summary>
    private async Task<List<ActivityTrend>> FetchTrendDataAsync(string periodType, int periodValue, int? year, int? month)
    {
        var request = new StatsRequest
        {
            Keyauth = _sessionService.UniqueId,
            PeriodType = periodType,
            PeriodValue = periodValue,
            Year = year,
            Month = month,
        };
        var response = await _statisticsService.GetUserActivityTrend(request);
        if (await _errorHandler.HandleTechnicalErrorAsync(response))
            return null;
        return response is { RetCode: ReturnCode.OPERATION_OK, Data: not null } ? response.Data : null;
    }

    /// <summary>
    /// Month 1–3 gives 1, 4–6 gives 2, 7–9 gives 3 and 10–12 gives 4. For example, month 8 gives
    /// (8-1)/3+1 = 3.
    /// </summary>
    private static int GetCurrentQuarter(DateTime dt)
    {
        return (dt.Month - 1) / 3 + 1;
    }

    private static int GetIsoWeekNumber(DateTime dt)
    {
        return ISOWeek.GetWeekOfYear(dt);
    }

    /// <summary>
    /// Mutable accumulator for one chart bucket. Counts are summed as long, then cast to float for
    /// the chart.
    /// </summary>
    private class TrendDataValue
    {
        public long Uploads { get; set; }
        public long Downloads { get; set; }
    }
    
    /// <summary>
    /// ".." tells Shell to navigate back one level from the current route.
    /// </summary>
    [RelayCommand]
    private async Task GoBack()
    {
        await Shell.Current.GoToAsync("..");
    }
}

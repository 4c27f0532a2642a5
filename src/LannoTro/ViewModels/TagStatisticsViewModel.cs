/*
 * Loads a user's tag usage statistics for five period grains and feeds them to one shared
 * word-cloud drawable. LoadTagsAsync sets each grain's period to the current date and fetches all
 * five at once through FetchAsync. Successful results go into _cache under a key built from the
 * grain and its period, and the selected grain is then shown. The slot commands switch grains
 * using cached data only. The picker sheet edits its own Picker* values, clamped between account
 * creation and now, and ApplyPicker copies them into the grain's period, fetching when that key is
 * not cached and restoring the old periods if the fetch fails.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using LannoTro.Services;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Graphics.Drawables;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Languages;
using ObleVex.Core.Models.Requests;
using ObleVex.Core.Models.Responses;
using ObleVex.Core.Services;

namespace LannoTro.ViewModels;

/// <summary>
/// ViewModel for TagStatisticsPage. Drives the user's tag usage word cloud.
/// A five-slot grain selector (Year / Quarter / Month / Week / Day) drives which data is shown.
/// Every grain is preloaded on arrival and memoised; subsequent grain changes
/// are served from the cache.
/// </summary>
public partial class TagStatisticsViewModel : ObservableObject
{
    private const string LogCtx = nameof(TagStatisticsViewModel);

    private readonly IAlertService _alertService;
    private readonly ISessionService _sessionService;
    private readonly IStatisticsService _statisticsService;
    // Seeds ShowCompactPills; subsequent updates arrive via INavigationChromeService.ChromeChanged.
    private readonly INavigationChromeService _navigationChromeService;
    private readonly IServiceErrorHandler _errorHandler;
    /// <summary>
    /// Stays false until SetTheme is called, so the light palette is used for anything drawn before
    /// the page reports its theme.
    /// </summary>
    private bool _isDarkTheme;

    /// <summary>
    /// Raised after the drawable's data or palette has been replaced, so the subscriber can
    /// repaint; the drawable is already updated when the event fires.
    /// </summary>
    public event EventHandler? RedrawRequested;

    private void RaiseRedrawRequested()
    {
        RedrawRequested?.Invoke(this, EventArgs.Empty);
    }

    // ── Shared ────────────────────────────────────────────────────
    [ObservableProperty]
    private bool isBusy;

    /// <summary>
    /// Set to false at the start of a load and back to true only when every preload has finished
    /// without throwing, so a failed load leaves it false.
    /// </summary>
    [ObservableProperty]
    private bool isDataReady;

    /// <summary>
    /// Descending from the current year down to the account creation year, filled once in the
    /// constructor.
    /// </summary>
    public List<int> AvailableYears { get; }

    /// <summary>Earliest date the picker allows (account creation date).</summary>
    public DateTime MinSelectableDate => _sessionService.Creation.Date;

    /// <summary>Latest date the picker allows (today, local).</summary>
    public DateTime MaxSelectableDate => DateTime.Today;

    /// <summary>
    /// Only fetches that returned data are stored, so each stored Data is non-null and a failed
    /// period is fetched again the next time it is applied. Entries are removed only by
    /// LoadTagsAsync.
    /// </summary>
    private readonly Dictionary<string, (List<TagUsageStat>? Data, string Label)> _cache = new();

    // ── Grain selector state ─────────────────────────────────────
    [ObservableProperty]
    private bool isYearSelected = true;

    [ObservableProperty]
    private bool isQuarterSelected;

    [ObservableProperty]
    private bool isMonthSelected;

    [ObservableProperty]
    private bool isWeekSelected;

    [ObservableProperty]
    private bool isDaySelected;

    [ObservableProperty]
    private bool showCompactPills;

    [ObservableProperty]
    private string periodLabel = string.Empty;

    // ── Bridge between grain selector slots and the shared Drawable ───────────
    public WordCloudDrawable Drawable { get; } = new();

    // ── Per-grain parameters ──────────────────────────────────────
    [ObservableProperty]
    private int yearGrainYear;

    /// <summary>
    /// The per-grain period values feed both CacheKey and FetchAsync. They stay 0 (or default for
    /// the day) until LoadTagsAsync runs, and OpenPicker reads 0 as "use the current period".
    /// </summary>
    [ObservableProperty]
    private int quarterGrainYear;

    [ObservableProperty]
    private int quarterGrainQuarter;

    [ObservableProperty]
    private int monthGrainYear;

    [ObservableProperty]
    private int monthGrainMonth;

    /// <summary>
    /// Holds the ISO week-based year, which can differ from the calendar year near New Year, so it
    /// is always paired with WeekGrainWeek.
    /// </summary>
    [ObservableProperty]
    private int weekGrainYear;

    [ObservableProperty]
    private int weekGrainWeek;

    /// <summary>
    /// Always stored without a time part (now.Date, PickerDate.Date), which keeps its yyyyMMdd
    /// cache key and its label stable.
    /// </summary>
    [ObservableProperty]
    private DateTime dayGrainDate;

    // ── Picker sheet state ────────────────────────────────────────
    [ObservableProperty]
    private bool isPickerOpen;

    /// <summary>
    /// A separate guard from IsBusy, so a picker apply can't start twice while its fetch is
    /// pending.
    /// </summary>
    [ObservableProperty]
    private bool isApplyingPicker;

    [ObservableProperty]
    private string pickerTitle = string.Empty;

    /// <summary>
    /// Each change cascades through OnPickerYearChanged, which re-clamps the quarter, month and
    /// week lists and the week range label.
    /// </summary>
    [ObservableProperty]
    private int pickerYear;

    [ObservableProperty]
    private int pickerQuarter;

    [ObservableProperty]
    private int pickerMonth;

    [ObservableProperty]
    private int pickerWeek;

    /// <summary>
    /// The list is replaced rather than edited, and since this is a plain property the change is
    /// announced by hand with OnPropertyChanged.
    /// </summary>
    public List<int> AvailableQuarters { get; private set; } = new() { 1, 2, 3, 4 };
    public List<int> AvailableMonths { get; private set; } = Enumerable.Range(1, 12).ToList();
    /// <summary>
    /// Starts at 53 entries but is cut to 52 or to the account's span once a picker year is set.
    /// </summary>
    public List<int> AvailableWeeks { get; private set; } = Enumerable.Range(1, 53).ToList();

    [ObservableProperty]
    private string pickerWeekRangeLabel = string.Empty;

    [ObservableProperty]
    private DateTime pickerDate;

    public TagStatisticsViewModel(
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

        // Seeded here and again in AttachChromeListener, since changes made while detached are not
        // received.
        ShowCompactPills = _navigationChromeService.ShowBottomBar;

        int accountYear = _sessionService.Creation.Year;
        int currentYear = DateTime.Now.Year;
        // For example, an account created in 2022 with the clock in 2024 gives Range(2022, 3)
        // reversed, which is 2024, 2023, 2022. Math.Max keeps at least the creation year when the
        // clock reads an earlier year.
        AvailableYears = Enumerable.Range(accountYear, Math.Max(1, currentYear - accountYear + 1))
                                   .Reverse()
                                   .ToList();
    }

    /// <summary>
    /// Each call adds another handler to ChromeChanged, so calls need to be paired one-to-one with
    /// DetachChromeListener.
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

    /// <summary>Called by the page when the platform theme changes.</summary>
    public void SetTheme(bool isDark)
    {
        // Only the colours change; the drawable keeps its current tags, which are redrawn with the
        // new palette.
        _isDarkTheme = isDark;
        Drawable.UpdatePalette(GetPalette());
        RaiseRedrawRequested();
    }

    private string[] GetPalette() => _isDarkTheme ? WordCloudPaletteDark : WordCloudPaletteLight;

    // High-chroma palettes: every colour stays unmistakably chromatic against the
    // page background, so the word cloud remains legible at each frequency level.
    // Light theme — rich, deeply saturated hues: unmistakably chromatic against the
    // near-white page background, so even the lowest frequency tier stays legible.
    private static readonly string[] WordCloudPaletteLight =
    {
        "#1565C0", // deep blue
        "#D84315", // deep orange
        "#009688", // teal
        "#AD1457", // pink / crimson
        "#8E24AA", // purple
        "#2E7D32"  // green
    };

    // Dark theme — brighter, more luminous variants so chromaticity survives against
    // the near-black page background.
    private static readonly string[] WordCloudPaletteDark =
    {
        "#1E88E5", // blue
        "#E65100", // orange
        "#26A69A", // teal
        "#D81B60", // pink / crimson
        "#AB47BC", // purple
        "#388E3C"  // green
    };

    /// <summary>
    /// Resets every grain to the current period and reloads all five from the service, then shows
    /// whichever grain is selected.
    /// </summary>
    public async Task LoadTagsAsync()
    {
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            IsDataReady    = false;
            // Clearing first makes a return visit fetch fresh data instead of showing results from
            // an earlier load.
            _cache.Clear();

            DateTime now = DateTime.Now;
            YearGrainYear = now.Year;
            QuarterGrainYear = now.Year;
            QuarterGrainQuarter = GetCurrentQuarter(now);
            MonthGrainYear = now.Year;
            MonthGrainMonth = now.Month;
            // Uses the ISO week-year rather than now.Year: on 30 December 2024 this gives week 1
            // of 2025, which a calendar year of 2024 would mismatch.
            WeekGrainYear = ISOWeek.GetYear(now);
            WeekGrainWeek = GetIsoWeekNumber(now);
            DayGrainDate = now.Date;

            // The period values above must be set before this point, because each preload reads
            // them for its request and its cache key. All five requests are started before any is
            // awaited.
            var year      = PreloadGrainAsync("year");
            var quarter   = PreloadGrainAsync("quarter");
            var month     = PreloadGrainAsync("month");
            var week      = PreloadGrainAsync("week");
            var day       = PreloadGrainAsync("day");

            // A null result from a fetch doesn't throw; that grain is simply left out of the
            // cache. An exception from any fetch goes to the catch below, and IsDataReady stays
            // false.
            await Task.WhenAll(year, quarter, month, week, day);
            // The slot selection survives reloads, so the grain that was active before is the one
            // shown again.
            ApplyFromCache(CurrentGrain());
            IsDataReady = true;
        }
        catch (System.Exception ex)
        {
            Tracer.Log(LogLevel.Error, LogCategory.Exception, LogCtx, $"Error loading tag cloud: {ex.Message}");
            await _alertService.ShowErrorSnackbar(Language.UI_ErrorServerText);
        }
        finally
        {
            IsBusy = false;
        }
    }

    // ── Per-grain preload & cache ────────────────────────────────
    private async Task PreloadGrainAsync(string grain)
    {
        // A null data value means the request failed or was rejected, and nothing is stored.
        var (data, label) = await FetchAsync(grain);
        if (data is not null)
            _cache[CacheKey(grain)] = (data, label);
    }

    /// <summary>
    /// Never fetches; it shows whatever is cached for the grain's current period, or an empty
    /// cloud.
    /// </summary>
    private void ApplyFromCache(string grain)
    {
        if (_cache.TryGetValue(CacheKey(grain), out var entry))
        {
            // The null-forgiving operator holds because only non-null data is ever put in the
            // cache.
            Drawable.SetData(entry.Data!, GetPalette());
            PeriodLabel = entry.Label;
            RaiseRedrawRequested();
        }
        else
        {
            // Nothing loaded for this grain: the previous grain's cloud is not left on show.
            Drawable.SetData(null, GetPalette());
            PeriodLabel = string.Empty;
            RaiseRedrawRequested();
        }
    }

    /// <summary>
    /// Index 0 to 4 maps to year, quarter, month, week and day; an index outside that range clears
    /// every flag, and CurrentGrain then falls back to year.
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

    [RelayCommand] private void SelectYear() => SelectSlot(0);
    [RelayCommand] private void SelectQuarter() => SelectSlot(1);
    [RelayCommand] private void SelectMonth() => SelectSlot(2);
    [RelayCommand] private void SelectWeek() => SelectSlot(3);
    [RelayCommand] private void SelectDay() => SelectSlot(4);

    /// <summary>
    /// Year is the fallback rather than a tested flag, so it is returned whenever no other flag is
    /// set.
    /// </summary>
    private string CurrentGrain()
    {
        if (IsQuarterSelected) return "quarter";
        if (IsMonthSelected) return "month";
        if (IsWeekSelected) return "week";
        if (IsDaySelected) return "day";
        return "year";
    }

    // ── Picker — open ────────────────────────────────────────────
    [RelayCommand]
    private void OpenPicker()
    {
        // Copies the selected grain's period into the picker fields, so cancelling the sheet
        // leaves the grain's period unchanged.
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
                // PickerYear is set first and triggers the cascade with the old PickerQuarter; the
                // quarter is then assigned and clamped again by the explicit recompute.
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
                // Changing PickerWeek also rebuilds the range label through OnPickerWeekChanged;
                // the explicit call covers the case where the week value is unchanged.
                PickerWeek = WeekGrainWeek > 0 ? WeekGrainWeek : GetIsoWeekNumber(DateTime.Now);
                RecomputeAvailableWeeks();
                RecomputeWeekRangeLabel();
                break;

            case "day":
                PickerTitle = Language.UI_TrendPickerTitleDayText;
                PickerDate = DayGrainDate != default ? DayGrainDate : DateTime.Today;
                break;
        }

        IsPickerOpen = true;
    }

    [RelayCommand]
    private void ClosePicker() => IsPickerOpen = false;

    // ── Picker — apply ───────────────────────────────────────────
    [RelayCommand]
    private async Task ApplyPicker()
    {
        if (IsApplyingPicker) return;
        IsApplyingPicker = true;
        // Snapshot of every grain's period, taken before any of them is changed, so a failed fetch
        // can put back exactly what is on screen.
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

            // Built after the period was updated, so the key names the newly picked period, for
            // example "quarter|2024|2".
            string key = CacheKey(grain);
            if (!_cache.TryGetValue(key, out var entry))
            {
                (List<TagUsageStat>? data, string label) = await FetchAsync(grain);
                // FetchAsync returns null data for a handled technical error, a non-OK return
                // code, a null response or null data.
                if (data == null)
                {
                    // The grain keeps the period still on show.
                    (YearGrainYear, QuarterGrainYear, QuarterGrainQuarter, MonthGrainYear, MonthGrainMonth, WeekGrainYear, WeekGrainWeek, DayGrainDate) = shownPeriods;
                    await _alertService.ShowErrorSnackbar(Language.UI_ErrorServerText);
                    return;
                }
                entry = (data, label);
                _cache[key] = entry;
            }

            Drawable.SetData(entry.Data!, GetPalette());
            PeriodLabel = entry.Label;
            RaiseRedrawRequested();
            // The sheet closes only on success; on a failed fetch it stays open with the user's
            // picks still in the Picker* fields.
            IsPickerOpen = false;
        }
        catch (System.Exception ex)
        {
            Tracer.Log(LogLevel.Error, LogCategory.Exception, LogCtx, $"Error applying picker: {ex.Message}");
            await _alertService.ShowErrorSnackbar(Language.UI_ErrorServerText);
        }
        finally
        {
            IsApplyingPicker = false;
        }
    }

    // ── Cascading availability ───────────────────────────────────
    partial void OnPickerYearChanged(int value)
    {
        // The week range label is rebuilt last because RecomputeAvailableWeeks may clamp
        // PickerWeek first.
        RecomputeAvailableQuarters();
        RecomputeAvailableMonths();
        RecomputeAvailableWeeks();
        RecomputeWeekRangeLabel();
    }

    partial void OnPickerWeekChanged(int value) => RecomputeWeekRangeLabel();

    /// <summary>
    /// With an account created in May 2023 and the clock in August 2024, picking 2023 gives
    /// quarters 2 to 4 and picking 2024 gives 1 to 3; a year that is both creation and current is
    /// bounded at both ends.
    /// </summary>
    private void RecomputeAvailableQuarters()
    {
        int accountYear = _sessionService.Creation.Year;
        int currentYear = DateTime.Now.Year;
        int minQ = 1;
        int maxQ = 4;
        if (PickerYear == accountYear) minQ = GetCurrentQuarter(_sessionService.Creation);
        if (PickerYear == currentYear) maxQ = GetCurrentQuarter(DateTime.Now);
        // Math.Max keeps at least one entry, so indexing the first element below can't fail.
        AvailableQuarters = Enumerable.Range(minQ, Math.Max(1, maxQ - minQ + 1)).ToList();
        OnPropertyChanged(nameof(AvailableQuarters));
        // An out-of-range selection snaps to the earliest allowed quarter.
        if (!AvailableQuarters.Contains(PickerQuarter)) PickerQuarter = AvailableQuarters[0];
    }

    private void RecomputeAvailableMonths()
    {
        int accountYear = _sessionService.Creation.Year;
        int currentYear = DateTime.Now.Year;
        int minM = 1;
        int maxM = 12;
        if (PickerYear == accountYear) minM = _sessionService.Creation.Month;
        if (PickerYear == currentYear) maxM = DateTime.Now.Month;
        AvailableMonths = Enumerable.Range(minM, Math.Max(1, maxM - minM + 1)).ToList();
        OnPropertyChanged(nameof(AvailableMonths));
        if (!AvailableMonths.Contains(PickerMonth)) PickerMonth = AvailableMonths[0];
    }

    private void RecomputeAvailableWeeks()
    {
        // Bounds are compared using ISO week-years, matching how PickerYear is used for weeks.
        int accountYear = ISOWeek.GetYear(_sessionService.Creation);
        int currentYear = ISOWeek.GetYear(DateTime.Now);
        int minW = 1;
        // ISOWeek.GetWeeksInYear returns 52 or 53, depending on the year.
        int maxW = ISOWeek.GetWeeksInYear(PickerYear);
        if (PickerYear == accountYear) minW = GetIsoWeekNumber(_sessionService.Creation);
        if (PickerYear == currentYear) maxW = GetIsoWeekNumber(DateTime.Now);
        AvailableWeeks = Enumerable.Range(minW, Math.Max(1, maxW - minW + 1)).ToList();
        OnPropertyChanged(nameof(AvailableWeeks));
        if (!AvailableWeeks.Contains(PickerWeek)) PickerWeek = AvailableWeeks[0];
    }

    /// <summary>
    /// For week 10 of 2024 this gives Monday 4 March to Sunday 10 March, shown as "04 – 10 March
    /// 2024"; week 9 crosses months and is shown as "26 Feb – 03 Mar 2024". Month names follow the
    /// current culture.
    /// </summary>
    private void RecomputeWeekRangeLabel()
    {
        try
        {
            DateTime monday = ISOWeek.ToDateTime(PickerYear, PickerWeek, DayOfWeek.Monday);
            DateTime sunday = monday.AddDays(6);
            PickerWeekRangeLabel = monday.Month == sunday.Month
                ? $"{monday:dd} – {sunday:dd MMMM yyyy}"
                : $"{monday:dd MMM} – {sunday:dd MMM yyyy}";
        }
        catch
        {
            // ISOWeek.ToDateTime throws for an invalid year or week, such as week 53 in a 52-week
            // year or year 0 before the picker is filled, and an empty label is shown instead.
            PickerWeekRangeLabel = string.Empty;
        }
    }

    // ── Combined fetch + label builder ───────────────────────────
    private string CacheKey(string grain) => grain switch
    {
        "year"    => $"{grain}|{YearGrainYear}",
        "quarter" => $"{grain}|{QuarterGrainYear}|{QuarterGrainQuarter}",
        "month"   => $"{grain}|{MonthGrainYear}|{MonthGrainMonth}",
        "week"    => $"{grain}|{WeekGrainYear}|{WeekGrainWeek}",
        "day"     => $"{grain}|{DayGrainDate:yyyyMMdd}",
        _ => string.Empty
    };

    /// <summary>
    /// Turns the grain's stored period into a stats request. PeriodValue carries the year, quarter,
    /// month, week or day of month, with Year and Month filled only where the grain needs them. The
    /// label is built from the same period fields once the response arrives.
    /// </summary>
    private async Task<(List<TagUsageStat>? Data, string Label)> FetchAsync(string grain)
    {
        int periodValue; int? year; int? month;
        switch (grain)
        {
            case "year":
                periodValue = YearGrainYear; year = null; month = null; break;
            case "quarter":
                periodValue = QuarterGrainQuarter; year = QuarterGrainYear; month = null; break;
            case "month":
                periodValue = MonthGrainMonth; year = MonthGrainYear; month = null; break;
            case "week":
                periodValue = WeekGrainWeek; year = WeekGrainYear; month = null; break;
            case "day":
                periodValue = DayGrainDate.Day; year = DayGrainDate.Year; month = DayGrainDate.Month; break;
            default:
                // An unknown grain returns no data without making a request.
                return (null, string.Empty);
        }

        var request = new StatsRequest
        {
            Keyauth = _sessionService.UniqueId,
            PeriodType = grain.ToUpper(),
            PeriodValue = periodValue,
            Year = year,
            Month = month
        };

        ServiceListResult<TagUsageStat>? response = await _statisticsService.GetUserTagsUsageStatsAsync(request);
        // When the handler reports that it dealt with a technical error, the fetch is treated as
        // failed.
        if (await _errorHandler.HandleTechnicalErrorAsync(response))
            return (null, string.Empty);

        if (response == null || response.RetCode != ReturnCode.OPERATION_OK || response.Data == null)
            return (null, string.Empty);

        // The label follows the current culture; for example, month 3 of 2024 gives "March 2024".
        string label = grain switch
        {
            "year" => $"{YearGrainYear}",
            "quarter" => $"{Language.UI_TrendQuarterLabelText} {QuarterGrainQuarter} - {QuarterGrainYear}",
            "month" => new DateTime(MonthGrainYear, MonthGrainMonth, 1).ToString("MMMM yyyy"),
            "week" => $"{Language.UI_TrendWeekLabelText} {WeekGrainWeek} - {WeekGrainYear}",
            "day" => DayGrainDate.ToString("dd MMMM yyyy"),
            _ => string.Empty
        };

        return (response.Data, label);
    }

    /// <summary>
    /// Integer division groups the months in threes: August gives (8 − 1) / 3 + 1 = 3.
    /// </summary>
    private static int GetCurrentQuarter(DateTime dt) => (dt.Month - 1) / 3 + 1;

    private static int GetIsoWeekNumber(DateTime dt) => ISOWeek.GetWeekOfYear(dt);

    /// <summary>
    /// The ".." route moves one level back in the Shell navigation stack.
    /// </summary>
    [RelayCommand]
    private async Task GoBack() => await Shell.Current.GoToAsync("..");
}

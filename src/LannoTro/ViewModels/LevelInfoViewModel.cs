/*
 * Presents the user's subscription level as observable text and flags for the UI. Refresh reads
 * the level from the session service, caps it to the six known levels, and rebuilds the marker,
 * title, subtitle and extra text from localized formats and the size table. RefreshFromServerAsync
 * asks the subscription service for the level, writes any change back into the session and then
 * calls Refresh. CancelServerRefresh shares a version counter with it, so a result still in flight
 * is dropped.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ObleVex.Core.Languages;
using ObleVex.Core.Models.Constants;
using ObleVex.Core.Models.Responses;
using ObleVex.Core.Services;

namespace LannoTro.ViewModels;

public partial class LevelInfoViewModel : ObservableObject
{
    /// <summary>
    /// Number of entries in LevelSizes; Refresh caps the level at LevelCount - 1 so indexing stays
    /// inside the table.
    /// </summary>
    private const int LevelCount = 6;

    private readonly ISessionService      _sessionService;
    private readonly ISubscriptionService _subscriptionService;
    /// <summary>
    /// Bumped by each server refresh and by cancellation; a reply is applied only if the counter
    /// still matches the value its call took.
    /// </summary>
    private int                           _serverRefreshVersion;

    public LevelInfoViewModel(ISessionService sessionService, ISubscriptionService subscriptionService)
    {
        _sessionService      = sessionService;
        _subscriptionService = subscriptionService;
        Refresh();
    }

    /// <summary>
    /// Changing the level re-raises all six Is*Current flags.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsFreeCurrent))]
    [NotifyPropertyChangedFor(nameof(IsBasicCurrent))]
    [NotifyPropertyChangedFor(nameof(IsAdvancedCurrent))]
    [NotifyPropertyChangedFor(nameof(IsTopCurrent))]
    [NotifyPropertyChangedFor(nameof(IsUltraCurrent))]
    [NotifyPropertyChangedFor(nameof(IsMaxCurrent))]
    private int currentLevel;

    [ObservableProperty]
    public partial string MarkerText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string SummaryTitle { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string SummarySubtitle { get; set; } = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSummaryExtra))]
    public partial string SummaryExtra { get; set; } = string.Empty;

    public bool HasSummaryExtra  => !string.IsNullOrEmpty(SummaryExtra);
    public bool IsFreeCurrent    => CurrentLevel == AppConstants.FREE;
    public bool IsBasicCurrent   => CurrentLevel == AppConstants.BASIC;
    public bool IsAdvancedCurrent => CurrentLevel == AppConstants.ADVANCED;
    public bool IsTopCurrent     => CurrentLevel == AppConstants.TOP;
    public bool IsUltraCurrent   => CurrentLevel == AppConstants.ULTRA;
    public bool IsMaxCurrent     => CurrentLevel == AppConstants.MAX;

    public void Refresh()
    {
        // Levels above the table are capped: a session level of 9 becomes 5, shown as position 6
        // of 6.
        var level = Math.Min((int)_sessionService.Level, LevelCount - 1);
        CurrentLevel    = level;
        MarkerText      = string.Format(Language.UI_LevelMarkerText, level + 1);
        SummaryTitle    = GetLevelName(level) + " · " + LevelSizes[level];
        SummaryExtra    = level > 0 ? string.Format(Language.UI_LevelFreeSpaceExtraText, LevelSizes[0]) : string.Empty;
        SummarySubtitle = string.Format(Language.UI_LevelPositionText, level + 1, LevelCount);
    }

    public async Task<bool> RefreshFromServerAsync()
    {
        // Captured before awaiting; a newer call or CancelServerRefresh makes this result stale.
        var version = ++_serverRefreshVersion;

        try
        {
            SubscriptionInfoResult? info = await _subscriptionService.GetInfo(_sessionService.UniqueId);
            if (info is null || version != _serverRefreshVersion)
                return false;
            // An unchanged level returns false and leaves the session untouched.
            if (info.Level == _sessionService.Level)
                return false;

            _sessionService.Level = info.Level;
            Refresh();
            return true;
        }
        catch (Exception)
        {
            // Any service failure is reported as no change rather than thrown.
            return false;
        }
    }

    public void CancelServerRefresh() => _serverRefreshVersion++;

    private static string GetLevelName(int level) => level switch
    {
        AppConstants.BASIC => Language.UI_LevelBasicText,
        AppConstants.ADVANCED => Language.UI_LevelAdvancedText,
        AppConstants.TOP => Language.UI_LevelTopText,
        AppConstants.ULTRA => Language.UI_LevelUltraText,
        AppConstants.MAX => Language.UI_LevelMaxText,
        _ => Language.UI_LevelFreeText,
    };

    private static readonly string[] LevelSizes = ["1 GB", "10 GB", "25 GB", "50 GB", "100 GB", "1 TB"];
}

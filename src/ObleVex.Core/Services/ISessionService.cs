/*
 * Holds per-user app session state: identity, SMS language, navigation and search context, cached
 * countries, coupon, level, pending mobile-change and recovery data, and queued uploads. It also
 * covers setup, updating from and building AppBaseInfo, and clearing.
 */
using System.Collections.ObjectModel;
using ObleVex.Core.Models;
using ObleVex.Core.Models.Responses;

namespace ObleVex.Core.Services;

public interface ISessionService
{
    void Initialize();
    string UniqueId { get; set; }
    DateTime Creation { get; set; }
    string SmsLang { get; set; }
    string NavigationCaller { get; set; }
    string LatestSearchTags { get; set; }
    SearchFilters LatestSearchFilters { get; set; }
    List<Country> CachedCountries { get; set; }
    string CouponCode { get; set; }
    /// <summary>
    /// Compare this value with the byte level constants FREE through MAX in AppConstants.
    /// </summary>
    byte Level { get; set; }
    bool IsIdentityVerifiedForMobileChange { get; set; }
    string PendingSmsLang { get; set; }
    string PendingRecoveryCode { get; set; }
    AppBaseInfo GetAppBaseInfo();
    void UpdateSession(AppBaseInfo info);
    void Clear();
    /// <summary>
    /// Shared mutable collection, so observers can bind to the queued upload items.
    /// </summary>
    ObservableCollection<UploadFileItem> PendingUploadFiles { get; set; }

}

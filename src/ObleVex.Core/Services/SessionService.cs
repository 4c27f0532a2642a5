/*
 * Keeps session state in memory: one AppBaseInfo record, exposed through pass-through properties,
 * plus navigation, search, verification and upload-queue fields. Initialize and Clear rebuild the
 * record from CreateDefaultInfo and blank most of the loose fields. UpdateSession swaps in a whole
 * record supplied by the caller. Because UniqueId, SmsLang, Level and the other pass-through
 * properties read and write _sessionData, replacing the record changes every value they return.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Models;
using ObleVex.Core.Models.Constants;
using ObleVex.Core.Models.Responses;

namespace ObleVex.Core.Services
{
    public class SessionService : ISessionService
    {
        /// <summary>
        /// Never null. The constructor, Initialize and Clear assign a default record, and
        /// UpdateSession refuses null.
        /// </summary>
        private AppBaseInfo _sessionData;

        // Stato RAM mantenuto confinato
        public List<Country> CachedCountries { get; set; } = new List<Country>();
        public string NavigationCaller { get; set; } = string.Empty;
        public string LatestSearchTags { get; set; } = string.Empty;
        public SearchFilters? LatestSearchFilters { get; set; }
        public bool IsIdentityVerifiedForMobileChange { get; set; }
        public string PendingSmsLang { get; set; } = string.Empty;
        public string PendingRecoveryCode { get; set; } = string.Empty;

        // Coda upload file condivisa tra Home e tutte le schede di ricerca:
        // sopravvive alla navigazione finche' questa sessione e' in memoria.
        public ObservableCollection<UploadFileItem>? PendingUploadFiles { get; set; }

        /// <summary>
        /// Used only as the logging context for this class.
        /// </summary>
        private readonly string _logCtx = "SessionService";

        public SessionService()
        {
            _sessionData = CreateDefaultInfo();
            Tracer.Log(LogLevel.Debug, LogCategory.App, _logCtx, "Ctor - Session storage created");
        }

        /// <summary>
        /// These properties keep no value of their own; each get or set goes to whichever record
        /// _sessionData holds at that moment.
        /// </summary>
        public string UniqueId { get => _sessionData.UniqueId; set => _sessionData.UniqueId = value; }
        public DateTime Creation { get => _sessionData.Creation; set => _sessionData.Creation = value; }
        public string SmsLang { get => _sessionData.SmsLang; set => _sessionData.SmsLang = value; }
        public string MobilePrefixes { get => _sessionData.MobilePrefixes; set => _sessionData.MobilePrefixes = value; }
        /// <summary>
        /// LangCount is surfaced under a different name, OfficialCulturesCount.
        /// </summary>
        public int OfficialCulturesCount { get => _sessionData.LangCount; set => _sessionData.LangCount = value; }
        public string CouponCode { get => _sessionData.CouponCode; set => _sessionData.CouponCode = value; }
        public byte Level { get => _sessionData.Level; set => _sessionData.Level = value; }

        /// <summary>
        /// Does the same resets as Clear. CachedCountries, PendingRecoveryCode and
        /// PendingUploadFiles are left untouched by both, so they outlive a reset.
        /// </summary>
        public void Initialize()
        {
            _sessionData = CreateDefaultInfo();
            
            // Reset anche del caller per prevenire leak tra sessioni
            NavigationCaller = string.Empty;
            LatestSearchTags = string.Empty;
            LatestSearchFilters = null;
            IsIdentityVerifiedForMobileChange = false;
            PendingSmsLang = string.Empty;
            Tracer.Log(LogLevel.Information, LogCategory.App, _logCtx, "RAM Session Initialized to Default");
        }

        public AppBaseInfo GetAppBaseInfo() => _sessionData;

        /// <summary>
        /// The given record is stored as the live session, and later property setters write into
        /// it. A null argument leaves the current record in place and only logs a warning.
        /// </summary>
        public void UpdateSession(AppBaseInfo appBaseInfo)
        {
            if (appBaseInfo != null)
            {
                _sessionData = appBaseInfo;
                Tracer.Log(LogLevel.Debug, LogCategory.App, _logCtx, $"RAM Session Updated: UID={_sessionData.UniqueId}, Lang={_sessionData.SmsLang}");
            }
            else
            {
                Tracer.Log(LogLevel.Warning, LogCategory.App, _logCtx, "UpdateSession called with null info. Update ignored.");
            }
        }

        public void Clear()
        {
            _sessionData = CreateDefaultInfo();
            NavigationCaller = string.Empty;
            LatestSearchTags = string.Empty;
            LatestSearchFilters = null;
            IsIdentityVerifiedForMobileChange = false;
            PendingSmsLang = string.Empty;
            Tracer.Log(LogLevel.Information, LogCategory.App, _logCtx, "RAM Session Cleared and Reset");
        }

        /// <summary>
        /// Builds a fresh record each time, so resets never share state with a previous session:
        /// UniqueId is the string form of Guid.Empty, SmsLang is AppConstants.SMS_LANG_DEFAULT,
        /// Level and LangCount are 0, and the rest are empty strings.
        /// </summary>
        private AppBaseInfo CreateDefaultInfo()
        {
            return new AppBaseInfo
            {
                UniqueId = Guid.Empty.ToString(),
                SmsLang = AppConstants.SMS_LANG_DEFAULT,
                MobilePrefixes = string.Empty,
                LangCount = 0,
                CouponCode = string.Empty,
                Level = 0
            };
        }
    }
}

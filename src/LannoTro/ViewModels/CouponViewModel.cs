/*
 * Shows the coupon code held by the session service and lets the user share it through the
 * platform share sheet. The code is loaded only when Refresh is called. HasCode, computed from the
 * code, controls whether sharing runs.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using ObleVex.Core.Languages;
using ObleVex.Core.Services;
using LannoTro.Services;

namespace LannoTro.ViewModels
{
    public partial class CouponViewModel : ObservableObject
    {
        private readonly ISessionService _sessionService;
        private readonly IAlertService _alertService;
        private readonly IServiceErrorHandler _errorHandler;

        public CouponViewModel(ISessionService sessionService, IAlertService alertService, IServiceErrorHandler errorHandler)
        {
            _sessionService = sessionService;
            _alertService = alertService;
            _errorHandler = errorHandler;
        }

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasCode))]
        string couponCode = string.Empty;

        private bool _isSharing;

        /// <summary>
        /// Raised along with CouponCode, so bindings to it update whenever Refresh changes the
        /// code.
        /// </summary>
        public bool HasCode => !string.IsNullOrEmpty(CouponCode);

        public void Refresh()
        {
            // A null code becomes empty, which makes HasCode false and disables sharing.
            CouponCode = _sessionService.CouponCode ?? string.Empty;
        }

        private string BuildShareMessage()
        {
            // The localized template receives the code as its first format argument.
            return string.Format(Language.UI_CouponShareMessageText, CouponCode);
        }

        [RelayCommand]
        private async Task ShareCoupon()
        {
            // Verrou anti double-touch : _isSharing bloque le re-entry
            // jusqu'à la fermeture de la feuille de partage native.
            if (_isSharing || !HasCode) return;
            _isSharing = true;

            try
            {
                await Share.Default.RequestAsync(new ShareTextRequest
                {
                    Title = Language.UI_PresentationCodeText,
                    Subject = Language.UI_CouponEmailSubjectText,
                    Text = BuildShareMessage()
                });
            }
            catch (FeatureNotSupportedException)
            {
                // Platforms without sharing get a warning, and any other failure shows the generic
                // error snackbar.
                await _alertService.ShowWarningSnackbar(Language.UI_CouponShareNotSupportedText);
            }
            catch (Exception)
            {
                await _alertService.ShowErrorSnackbar(Language.UI_ErrorUnexpectedText);
            }
            finally
            {
                // Cleared in finally so a failed or cancelled share does not block later attempts.
                _isSharing = false;
            }
        }
    }
}

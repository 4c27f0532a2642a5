/*
 * Runs the coupon step of a registration flow. The user types a coupon or scans one with the
 * camera, and the code is normalized, checked locally and then checked through the login service.
 * Username, password, country and mobile arrive as Shell query properties, and on success they are
 * passed on, with the normalized coupon, to the next page. Scanner results come in through
 * HandleScannedValueAsync, which feeds Confirm. The two methods share IsBusy, IsScanning and the
 * _scanHandling flag: a scan sets the flag, and Confirm's finally block clears it.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Media;
using ObleVex.Core.Helpers;
using ObleVex.Core.Languages;
using ObleVex.Core.Models;
using ObleVex.Core.Models.Responses;
using ObleVex.Core.Services;
using LannoTro.Core.Messages;
using LannoTro.Services;

namespace LannoTro.ViewModels
{
    // Les paramètres arrivent déjà en mémoire via Shell nav ; on ne les relaie
    // jamais dans l'URL.
    [QueryProperty(nameof(Username), nameof(Username))]
    [QueryProperty(nameof(Password), nameof(Password))]
    [QueryProperty(nameof(SelectedCountryCode), nameof(SelectedCountryCode))]
    [QueryProperty(nameof(Mobile), nameof(Mobile))]
    public partial class CouponEntryViewModel : ObservableObject, IDefaultActionViewModel
    {
        private readonly ILoginService _loginService;
        private readonly IAlertService _alertService;
        private readonly IServiceErrorHandler _errorHandler;

        public CouponEntryViewModel(ILoginService loginService, IAlertService alertService, IServiceErrorHandler errorHandler)
        {
            _loginService = loginService;
            _alertService = alertService;
            _errorHandler = errorHandler;
            // Read once at construction and get-only, so later changes in device capability are
            // not picked up.
            IsCameraAvailable = DetectCamera();
        }

        [ObservableProperty] string username = string.Empty;
        [ObservableProperty] string password = string.Empty;
        [ObservableProperty] CountrySelection selectedCountryCode;
        [ObservableProperty] string mobile = string.Empty;

        /// <summary>
        /// Both notifications let the confirm button and any format hint update as the user types.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(ConfirmCommand))]
        [NotifyPropertyChangedFor(nameof(IsCodeFormatValid))]
        string couponText = string.Empty;

        /// <summary>
        /// Keeps ConfirmCommand disabled while a coupon check is in progress, so the check cannot
        /// start twice.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(ConfirmCommand))]
        bool isBusy;

        [ObservableProperty] bool isScanning;

        public bool IsCameraAvailable { get; }

        /// <summary>
        /// Checks the raw text, while Confirm checks the normalized form again before sending it.
        /// </summary>
        public bool IsCodeFormatValid => CouponCodeHelper.IsValid(CouponText);

        public ICommand DefaultActionCommand => ConfirmCommand;

        /// <summary>
        /// Only Android or iOS phones and tablets that report capture support count as having a
        /// camera. Any exception from MediaPicker is treated as no camera.
        /// </summary>
        private static bool DetectCamera()
        {
            if (DeviceInfo.Current.Platform != DevicePlatform.Android
                && DeviceInfo.Current.Platform != DevicePlatform.iOS)
                return false;

            if (DeviceInfo.Current.Idiom != DeviceIdiom.Phone && DeviceInfo.Current.Idiom != DeviceIdiom.Tablet)
                return false;

            try
            {
                return MediaPicker.Default.IsCaptureSupported;
            }
            catch
            {
                return false;
            }
        }

        private bool CanConfirm() => IsCodeFormatValid && !IsBusy;

        [RelayCommand(CanExecute = nameof(CanConfirm))]
        private async Task Confirm()
        {
            var code = CouponCodeHelper.Normalize(CouponText);
            if (!CouponCodeHelper.IsValid(code)) return;
            IsBusy = true;
            // Stops the scanner so it does not deliver more values while the request is in flight.
            IsScanning = false;

            try
            {
                var result = await _loginService.CheckCoupon("00000000-0000-0000-0000-000000000000", code);

                // When the handler reports that it dealt with a technical error, the method
                // returns with no snackbar. The finally block still clears IsBusy and the scan
                // flag.
                if (await _errorHandler.HandleTechnicalErrorAsync(result)) return;

                switch (result.RetCode)
                {
                    case ReturnCode.OPERATION_OK:
                        // The message is sent before navigation starts, so listeners learn of the
                        // step change even if Shell.Current is null.
                        WeakReferenceMessenger.Default.Send(new RegistrationFlowAdvancedMessage());
                        if (Shell.Current != null)
                            await Shell.Current.GoToAsync("EndUserInformations", new Dictionary<string, object>
                            {
                                [nameof(Username)] = Username,
                                [nameof(Password)] = Password,
                                [nameof(SelectedCountryCode)] = SelectedCountryCode,
                                [nameof(Mobile)] = Mobile,
                                ["Coupon"] = code
                            });
                        break;
                    // These known return codes each show their own warning, and any other code
                    // falls to the generic error snackbar.
                    case -6:
                        await _alertService.ShowWarningSnackbar(Language.DATABASE_COUPON_NOT_FOUND);
                        break;
                    case -7:
                        await _alertService.ShowWarningSnackbar(Language.DATABASE_COUPON_REFERRER_NOT_ACTIVE);
                        break;
                    case -8:
                        await _alertService.ShowWarningSnackbar(Language.DATABASE_COUPON_INVALID_FORMAT);
                        break;
                    default:
                        await _alertService.ShowErrorSnackbar(Language.UI_ErrorUnexpectedText);
                        break;
                }
            }
            finally
            {
                IsBusy = false;
                // Relâche l'anti-rebond : un scan faux positif (ou un retour arrière
                // après coupon inconnu) ne doit pas bloquer un scan ultérieur légitime.
                Interlocked.Exchange(ref _scanHandling, 0);
            }
        }

        [RelayCommand]
        private async Task ToggleScan()
        {
            // Turning scanning off needs no permission or availability check.
            if (IsScanning)
            {
                IsScanning = false;
                return;
            }

            if (!IsCameraAvailable || IsBusy) return;

            // The permission prompt appears only when the current status is not already granted.
            var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if (status != PermissionStatus.Granted)
                status = await Permissions.RequestAsync<Permissions.Camera>();

            if (status != PermissionStatus.Granted)
            {
                await _alertService.ShowWarningSnackbar(Language.UI_CouponCameraPermissionDeniedText);
                return;
            }

            IsScanning = true;
        }

        // Anti-rebond léger : au plus une annonce d'erreur de scan toutes les 3 s.
        private DateTime _lastInvalidScanUtc = DateTime.MinValue;

        // Guard at most one auto-confirm per successful scan. Prevents re-entrancy from the
        // scanner callback firing repeatedly on the same QR.
        private int _scanHandling;

        /// <summary>
        /// A repeat callback for the same QR exits at CompareExchange: the first call moves
        /// _scanHandling from 0 to 1, and later calls see 1 until Confirm or the invalid branch
        /// resets it to 0.
        /// </summary>
        public async Task HandleScannedValueAsync(string raw)
        {
            if (!IsScanning || IsBusy) return;
            if (Interlocked.CompareExchange(ref _scanHandling, 1, 0) != 0) return;

            var code = CouponCodeHelper.Normalize(raw);
            if (!CouponCodeHelper.IsValid(code))
            {
                // The timestamp changes only when a warning is shown. With invalid scans at 0 s, 1
                // s and 4 s, warnings appear at 0 s and 4 s, because 1 − 0 is not over 3 but 4 − 0
                // is.
                if (DateTime.UtcNow - _lastInvalidScanUtc > TimeSpan.FromSeconds(3))
                {
                    _lastInvalidScanUtc = DateTime.UtcNow;
                    await _alertService.ShowWarningSnackbar(Language.UI_CouponScanInvalidText);
                }
                // Relâche l'anti-rebond : sinon un QR qui ne passe pas la validation bloque les scans suivants.
                Interlocked.Exchange(ref _scanHandling, 0);
                return;
            }

            // Setting CouponText first shows the scanned code in the field and refreshes the
            // command state before the confirm runs.
            CouponText = code;
            await ConfirmCommand.ExecuteAsync(null);
        }

        /// <summary>
        /// Public so code outside the view model can end scanning without going through the toggle
        /// command.
        /// </summary>
        public void StopScanning() => IsScanning = false;

        [RelayCommand]
        private async Task Back()
        {
            // Scanning is switched off before leaving so the camera does not keep feeding this
            // page.
            IsScanning = false;
            if (Shell.Current != null) await Shell.Current.GoToAsync("..");
        }
    }
}

using CommunityToolkit.Maui;
using Microsoft.Extensions.Logging;
using LannoTro.ViewModels;
using LannoTro.Views;
using LannoTro.Services;
#if WINDOWS
using Microsoft.UI.Xaml.Input;
using Windows.System;
#endif
using ZXing.Net.Maui.Controls;
using Microsoft.Maui.Handlers;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using LannoTro.Controls;
using Microsoft.Maui.LifecycleEvents;
using System.Text.Json;
using ObleVex.Core.Services;
using ObleVex.Core.Platforms.Services;
#if ANDROID
using ObleVex.Core.Platforms.Android;
#endif

namespace LannoTro
{
    public static class MauiProgram
    {
        static IServiceProvider _serviceProvider;
        private static X509Certificate2? _internalCaCert;

        /// <summary>
        /// Construit l'application : plug-ins, polices, handlers, cycle de vie Windows,
        /// clients HTTP nommés, réglages livrés avec l'application, services, pages et ViewModels.
        /// </summary>
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder
                .UseMauiApp<App>()
                .UseMauiCommunityToolkit()
                .UseMauiCommunityToolkitMediaElement()
                .UseBarcodeReader()
                .ConfigureFonts(fonts =>
                {
                    fonts.AddFont("fa-solid-900.ttf", "AwesomeFontSolid");
                    fonts.AddFont("fa-solid-900.ttf", "FontAwesome");
                })
                .ConfigureMauiHandlers(handlers =>
                {
                    handlers.AddHandler<BorderlessEntry, BorderlessEntryHandler>();
                    handlers.AddHandler<BorderlessPicker, BorderlessPickerHandler>();
                    handlers.AddHandler<BorderlessEditor, BorderlessEditorHandler>();
                })
#if WINDOWS
                .ConfigureLifecycleEvents(events =>
                {
                    events.AddWindows(windows => windows.OnWindowCreated(window =>
                    {
                        // Touche "Entrée" sur toute la fenêtre → DefaultActionCommand de la page courante
                        if (window.Content != null)
                        {
                            window.Content.KeyDown += GlobalPage_KeyDown;
                        }

                        // Le service clavier desktop a besoin de la fenêtre native et de sa DispatcherQueue
                        if (_serviceProvider.GetRequiredService<IKeyboardService>() is ObleVex.Core.Platforms.Services.Windows.KeyboardServiceDesktop keyboardService)
                        {
                            keyboardService.Initialize(window);
                        }
                    }));
                })
#endif
                ;

            // Certificat de l'AC interne, chargé une seule fois pour la validation TLS
            _internalCaCert = LoadInternalCaCertificate();

            // Réglages livrés avec l'application (Resources/Raw/clientsettings.json)
            using (var settingsStream = FileSystem.OpenAppPackageFileAsync("clientsettings.json").GetAwaiter().GetResult())
            using (var settingsDocument = JsonDocument.Parse(settingsStream))
            {
                builder.Services.AddSingleton(settingsDocument.RootElement.GetProperty("UploadSettings").Deserialize<ObleVex.Core.Models.UploadSettings>()!);
                builder.Services.AddSingleton(settingsDocument.RootElement.GetProperty("IdleSettings").Deserialize<ObleVex.Core.Configuration.IdleSettings>()!);
            }

            // Clients HTTP nommés sur l'adresse de base résolue
            builder.Services.AddHttpClient("StandardApiClient", (sp, client) =>
            {
                client.BaseAddress = new Uri(sp.GetRequiredService<IApiEndpointResolver>().GetBaseUrl());
            }).ConfigurePrimaryHttpMessageHandler(GetHttpMessageHandler);

            builder.Services.AddHttpClient("UploadClient", (sp, client) =>
            {
                client.BaseAddress = new Uri(sp.GetRequiredService<IApiEndpointResolver>().GetBaseUrl());
            }).ConfigurePrimaryHttpMessageHandler(GetUploadHttpMessageHandler);

            // Services plateforme
            builder.Services.AddSingleton<IApiEndpointResolver, ApiEndpointResolver>();
            builder.Services.AddSingleton<ILocalSettingsStore, LocalSettingsStore>();
            builder.Services.AddSingleton<IIdleService, IdleService>();
            builder.Services.AddSingleton<IConnectivityProvider, ConnectivityProvider>();
            builder.Services.AddSingleton<IExitService, ExitService>();
            builder.Services.AddSingleton<INavigationChromeService, NavigationChromeService>();
            builder.Services.AddSingleton<ISmsOtpReaderService, SmsOtpReaderService>();
            builder.Services.AddSingleton<IThumbnailService, ObleVex.Core.Graphics.Services.ThumbnailService>();
            builder.Services.AddSingleton<IDownloadFileWriter, ObleVex.Core.Platforms.Services.Windows.DownloadFileWriter>();
            builder.Services.AddSingleton<IKeyboardService, ObleVex.Core.Platforms.Services.Windows.KeyboardServiceDesktop>();
            builder.Services.AddSingleton<CommunityToolkit.Maui.Media.ISpeechToText>(CommunityToolkit.Maui.Media.SpeechToText.Default);

            // Services du cœur (la session est unique pour toute l'application)
            builder.Services.AddSingleton<ISessionService, SessionService>();
            builder.Services.AddSingleton<ILoginService, LoginService>();
            builder.Services.AddSingleton<ICountriesInfoService, CountriesInfoService>();
            builder.Services.AddSingleton<ISessionCheckService, SessionCheckService>();
            builder.Services.AddSingleton<IStatisticsService, StatisticsService>();
            builder.Services.AddSingleton<IStorageStatisticsService, StorageStatisticsService>();
            builder.Services.AddSingleton<ISubscriptionService, SubscriptionService>();
            builder.Services.AddSingleton<ITagExtractionService, TagExtractionService>();
            builder.Services.AddSingleton<IContentTransferService, ContentTransferService>();
            builder.Services.AddSingleton<IContentInfoService, ContentInfoService>();
            builder.Services.AddSingleton<IAlertsCountService, AlertsCountService>();
            builder.Services.AddSingleton<IMetadataService, MetadataService>();
            builder.Services.AddSingleton<ITransferActivityService, TransferActivityService>();

            // Services de l'application
            builder.Services.AddSingleton<IAuthSessionService, AuthSessionService>();
            builder.Services.AddSingleton<IAlertService, AlertService>();
            builder.Services.AddSingleton<IServiceErrorHandler, ServiceErrorHandler>();
            builder.Services.AddSingleton<ISessionWatcher, SessionWatcher>();
            builder.Services.AddSingleton<IResultContentService, ResultContentService>();
            builder.Services.AddSingleton<IAboutInfoProvider, AppVersionInfoProvider>();
            builder.Services.AddSingleton<IAboutInfoProvider, DeviceInfoProvider>();

            // Shell et démarrage
            builder.Services.AddSingleton<AppShell>();
            builder.Services.AddTransient<SplashPage>();
            builder.Services.AddTransient<SplashPageViewModel>();

            // Pages et ViewModels
            builder.Services.AddTransient<LoginView>();
            builder.Services.AddTransient<LoginViewModel>();
            builder.Services.AddTransient<OtpValidationView>();
            builder.Services.AddTransient<OtpValidationViewModel>();
            builder.Services.AddTransient<RegistrationView>();
            builder.Services.AddTransient<RegistrationViewModel>();
            builder.Services.AddTransient<CountryPickerView>();
            builder.Services.AddTransient<CountryPickerViewModel>();
            builder.Services.AddTransient<CouponEntryView>();
            builder.Services.AddTransient<CouponEntryViewModel>();
            builder.Services.AddTransient<EndUserInformationsView>();
            builder.Services.AddTransient<EndUserInformationsViewModel>();
            builder.Services.AddTransient<PrivacyPolicyView>();
            builder.Services.AddTransient<PrivacyPolicyViewModel>();
            builder.Services.AddTransient<RecoveryCodeView>();
            builder.Services.AddTransient<RecoveryCodeViewModel>();
            builder.Services.AddTransient<ForcedResetPasswordView>();
            builder.Services.AddTransient<ForcedResetPasswordViewModel>();
            builder.Services.AddTransient<LostPhoneView>();
            builder.Services.AddTransient<LostPhoneViewModel>();
            builder.Services.AddTransient<HomeView>();
            builder.Services.AddTransient<HomeViewModel>();
            builder.Services.AddTransient<SettingsView>();
            builder.Services.AddTransient<SettingsViewModel>();
            builder.Services.AddTransient<ProfileView>();
            builder.Services.AddTransient<ProfileViewModel>();
            builder.Services.AddTransient<AlertsView>();
            builder.Services.AddTransient<AlertsViewModel>();
            builder.Services.AddTransient<ConsumptionView>();
            builder.Services.AddTransient<ConsumptionViewModel>();
            builder.Services.AddTransient<StatisticsView>();
            builder.Services.AddTransient<StatisticsViewModel>();
            builder.Services.AddTransient<GlobalStatisticsView>();
            builder.Services.AddTransient<GlobalStatisticsViewModel>();
            builder.Services.AddTransient<TrendsStatisticsView>();
            builder.Services.AddTransient<TrendsStatisticsViewModel>();
            builder.Services.AddTransient<TagStatisticsView>();
            builder.Services.AddTransient<TagStatisticsViewModel>();
            builder.Services.AddTransient<AccountView>();
            builder.Services.AddTransient<AccountViewModel>();
            builder.Services.AddTransient<ChangePasswordView>();
            builder.Services.AddTransient<ChangePasswordViewModel>();
            builder.Services.AddTransient<ChangeMobileNumberView>();
            builder.Services.AddTransient<ChangeMobileNumberViewModel>();
            builder.Services.AddTransient<RequestPukView>();
            builder.Services.AddTransient<RequestPukViewModel>();
            builder.Services.AddTransient<CouponView>();
            builder.Services.AddTransient<CouponViewModel>();
            builder.Services.AddTransient<LevelInfoView>();
            builder.Services.AddTransient<LevelInfoViewModel>();

            // Pages réutilisées (IResettableViewModel) : un seul ViewModel, remis à zéro par Cleanup()
            builder.Services.AddTransient<SearchView>();
            builder.Services.AddSingleton<SearchViewModel>();
            builder.Services.AddTransient<UploadView>();
            builder.Services.AddSingleton<UploadViewModel>();
            builder.Services.AddTransient<ResultsGridView>();
            builder.Services.AddSingleton<ResultsGridViewModel>();
            builder.Services.AddTransient<UploadFileGridView>();
            builder.Services.AddSingleton<UploadFileGridViewModel>();

            var app = builder.Build();
            _serviceProvider = app.Services;
            return app;
        }

        /// <summary>
        /// Charge le certificat de l'AC interne ObleVex depuis les assets embarqués.
        /// Ces données sont publiques (la clé publique de l'AC, pas la clé privée).
        /// </summary>
        private static X509Certificate2? LoadInternalCaCertificate()
        {
            try
            {
                using var stream = FileSystem.OpenAppPackageFileAsync("garralor-ca.crt").GetAwaiter().GetResult();
                using var ms = new MemoryStream();
                stream.CopyTo(ms);
                return X509CertificateLoader.LoadCertificate(ms.ToArray());
            }
            catch
            {
                // Si le cert est absent, seules les chaînes validées par le système seront acceptées
                return null;
            }
        }

        /// <summary>
        /// Validation TLS stricte avec le cert AC interne.
        /// </summary>
        private static bool IsServerCertificateValid(X509Certificate? cert, X509Chain? chain, System.Net.Security.SslPolicyErrors errors)
        {
            // Cert système valide → accepté
            if (errors == System.Net.Security.SslPolicyErrors.None)
                return true;

            // Si pas de cert interne chargé, rejeter par défaut
            if (_internalCaCert == null || cert == null)
                return false;

            // RemoteCertificateChainErrors = cert utilise notre AC interne (non publique)
            if (errors == System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors)
            {
                using var customChain = new X509Chain();
                customChain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                customChain.ChainPolicy.CustomTrustStore.Add(_internalCaCert);
                customChain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;

                // Ajouter les certs intermédiaires du chain serveur
                if (chain != null)
                {
                    for (int i = 1; i < chain.ChainElements.Count; i++)
                        customChain.ChainPolicy.ExtraStore.Add(chain.ChainElements[i].Certificate);
                }

                var serverCert = new X509Certificate2(cert);
                var isChainValid = customChain.Build(serverCert);

                if (!isChainValid)
                    return false;

                // Vérifier que la racine du chain est bien notre cert AC
                var rootInChain = customChain.ChainElements[customChain.ChainElements.Count - 1].Certificate;
                return rootInChain.RawData.AsSpan().SequenceEqual(_internalCaCert.RawData);
            }

            // Toute autre erreur (nom, expiration, etc.) → rejeter
            return false;
        }

        /// <summary>
        /// Retourne un handler pour les uploads chunkés.
        /// </summary>
        private static HttpMessageHandler GetUploadHttpMessageHandler()
        {
            return GetHttpMessageHandler();
        }

        private static HttpMessageHandler GetHttpMessageHandler()
        {
            var handler = new HttpClientHandler();

            handler.ServerCertificateCustomValidationCallback = (m, cert, chain, errors) =>
            {
                return IsServerCertificateValid(cert, chain, errors);
            };

            return handler;
        }

        /// <summary>
        /// Récupère la page courante de l'application de manière sécurisée
        /// </summary>
        private static Microsoft.Maui.Controls.Page? GetCurrentPage()
        {
            // Shell.Current.CurrentPage est plus fiable que Application.Current.Windows[0].Page
            return Microsoft.Maui.Controls.Shell.Current?.CurrentPage
                ?? Microsoft.Maui.Controls.Application.Current?.Windows.FirstOrDefault()?.Page;
        }

#if WINDOWS
        private static void GlobalPage_KeyDown(object sender, KeyRoutedEventArgs e)
        {
            // On ne réagit que sur la touche "Entrée"
            if (e.Key != VirtualKey.Enter)
                return;

            // Récupère la page actuellement affichée (Shell current page ou fallback Application.Windows[0].Page)
            var currentPage = GetCurrentPage();

            // On cherche le ViewModel actuel via le BindingContext de cette page
            if (currentPage?.BindingContext is IDefaultActionViewModel targetVm &&
                targetVm.DefaultActionCommand != null)
            {
                e.Handled = true; // On consomme l'événement pour éviter les comportements par défaut

                // Exécution de la commande sur le thread UI principal
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    targetVm.DefaultActionCommand?.Execute(null);
                });
            }
        }
#endif
    }
}

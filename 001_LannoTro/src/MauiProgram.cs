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
using LannoTro.Controls.Handlers;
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

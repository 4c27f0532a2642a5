/*
 * Tracks whether the device has internet access and forwards platform connectivity changes to the
 * app. The constructor subscribes to Connectivity.Current.ConnectivityChanged. Each change is
 * reduced to a single bool and published twice: first through the ConnectivityChanged event, then
 * as a ConnectivityChangedMessage on the default WeakReferenceMessenger.
 */
using CommunityToolkit.Mvvm.Messaging;

using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Messages;
using ObleVex.Core.Services;

namespace ObleVex.Core.Platforms.Services
{
    public class ConnectivityProvider : IConnectivityProvider
    {
        private readonly string _logContext;

        public event EventHandler<bool>? ConnectivityChanged;

        /// <summary>
        /// Only NetworkAccess.Internet counts as connected; ConstrainedInternet, Local and None all
        /// read as false.
        /// </summary>
        public bool IsConnected => Connectivity.Current.NetworkAccess == NetworkAccess.Internet;

        public ConnectivityProvider()
        {
            _logContext = GetType().Name;

            Tracer.Log(LogLevel.Debug, LogCategory.Integrity, _logContext,
                $"Ctor START");

            Connectivity.Current.ConnectivityChanged += OnConnectivityChanged;

            Tracer.Log(LogLevel.Info, LogCategory.Integrity, _logContext,
                $"Initial Connectivity State: {(IsConnected ? "ONLINE" : "OFFLINE")} (Access: {Connectivity.Current.NetworkAccess})");

            Tracer.Log(LogLevel.Debug, LogCategory.Integrity, _logContext,
                $"Ctor END");
        }

        private void OnConnectivityChanged(object? sender, ConnectivityChangedEventArgs e)
        {
            var isNowConnected = e.NetworkAccess == NetworkAccess.Internet;

            Tracer.Log(LogLevel.Warning, LogCategory.Integrity, _logContext,
                $"NETWORK CHANGE DETECTED: {e.NetworkAccess} (IsConnected: {isNowConnected})");

            // If an event subscriber throws, the exception is caught and logged here. Because the
            // event is raised first, the Messenger send for that change is also skipped.
            try
            {
                // Notifica via evento legacy
                ConnectivityChanged?.Invoke(this, isNowConnected);
                Tracer.Log(LogLevel.Debug, LogCategory.Integrity, _logContext, "ConnectivityChanged event invoked");

                // Notifica via Messenger
                WeakReferenceMessenger.Default.Send(new ConnectivityChangedMessage(isNowConnected));
                Tracer.Log(LogLevel.Debug, LogCategory.Integrity, _logContext, "ConnectivityChangedMessage sent via Messenger");
            }
            catch (Exception ex)
            {
                Tracer.Log(LogLevel.Error, LogCategory.Integrity, _logContext, $"Error during connectivity notification: {ex.Message}");
            }
        }
    }
}

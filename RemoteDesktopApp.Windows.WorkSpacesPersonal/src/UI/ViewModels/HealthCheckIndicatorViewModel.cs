/*
 * Drives one health indicator's color and tooltip from health check messages sent over the
 * messenger. The constructor registers for Started and Completed messages. A Started message
 * resets the indicator to the neutral in-progress look unless SetInProgress has set a hold flag,
 * and only a Completed message clears that flag. A Completed message picks an outcome in priority
 * order: any unhealthy check gives error, then UDP latency above 150 ms gives warning, and
 * otherwise success. Every bound property update goes through DispatchToUi.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Messages;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Models;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using System;
using System.Windows;
using System.Windows.Media;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels
{
    public sealed partial class HealthCheckIndicatorViewModel : ObservableObject,
        IRecipient<HealthCheckStartedMessage>,
        IRecipient<HealthCheckCompletedMessage>
    {
        private readonly IMessenger _messenger;
        private readonly ILocalizationManager _localization;
        /// <summary>
        /// Set by SetInProgress and cleared by a Completed message; while it is true, Started
        /// messages leave the indicator untouched.
        /// </summary>
        private bool _holdInProgress;

        [ObservableProperty]
        private Brush _statusBrush;

        [ObservableProperty]
        private string _toolTipText;

        public HealthCheckIndicatorViewModel(IMessenger messenger, ILocalizationManager localization)
        {
            _messenger = messenger;
            _localization = localization;

            // These assign the backing fields directly, so no property change notification fires
            // during construction.
            _statusBrush = GetBrush("Brand.Text.Secondary");
            _toolTipText = _localization.GetString("HEALTH_CHECK_IN_PROGRESS");

            _messenger.Register<HealthCheckStartedMessage>(this);
            _messenger.Register<HealthCheckCompletedMessage>(this);
        }

        /// <summary>
        /// Sets the indicator to "in progress" and holds it there until the next Completed message arrives.
        /// </summary>
        public void SetInProgress()
        {
            _holdInProgress = true;

            DispatchToUi(() =>
            {
                StatusBrush = GetBrush("Brand.Text.Secondary");
                ToolTipText = _localization.GetString("HEALTH_CHECK_IN_PROGRESS");
            });
        }

        void IRecipient<HealthCheckStartedMessage>.Receive(HealthCheckStartedMessage message)
        {
            if (_holdInProgress)
            {
                return;
            }

            DispatchToUi(() =>
            {
                StatusBrush = GetBrush("Brand.Text.Secondary");
                ToolTipText = _localization.GetString("HEALTH_CHECK_IN_PROGRESS");
            });
        }

        void IRecipient<HealthCheckCompletedMessage>.Receive(HealthCheckCompletedMessage message)
        {
            _holdInProgress = false;
            // The status is computed on the thread that receives the message; only the property
            // assignment is dispatched to the UI.
            var (brush, tooltip) = ComputeStatus(message.Result);

            DispatchToUi(() =>
            {
                StatusBrush = brush;
                ToolTipText = tooltip;
            });
        }

        private (Brush brush, string tooltip) ComputeStatus(HealthCheckCycleResult result)
        {
            // Failures are checked before latency, so a failure wins: an unhealthy TCP check with
            // a 200 ms UDP round trip gives error, not warning.
            if (IsUnhealthy(result.OsNetworkStatus) ||
                IsCheckUnhealthy(result.InternetConnectivity) ||
                IsCheckUnhealthy(result.BrokerPing) ||
                IsCheckUnhealthy(result.TcpConnectivity) ||
                IsCheckUnhealthy(result.UdpConnectivity))
            {
                return (GetBrush("Brand.Status.Error"), _localization.GetString("HEALTH_CHECK_FAILED"));
            }

            // The comparison is strict: 150 ms still counts as success and 151 ms gives warning,
            // with the round-trip time passed as the format argument of the localized text.
            if (result.UdpRoundTripTimeMillis > 150)
            {
                return (
                    GetBrush("Brand.Status.Warning"),
                    string.Format(_localization.GetString("HEALTH_CHECK_HIGH_LATENCY"), result.UdpRoundTripTimeMillis));
            }

            return (GetBrush("Brand.Status.Success"), _localization.GetString("HEALTH_CHECK_ALL_PASSED"));
        }

        private static bool IsCheckUnhealthy(IndividualCheckResult check)
            => check.Status == CheckStatus.Unhealthy;

        private static bool IsUnhealthy(OsNetworkStatusResult os)
            => os.IsFailed || os.Level == NetworkConnectivityLevel.None;

        private static Brush GetBrush(string resourceKey)
            => Application.Current?.TryFindResource(resourceKey) as Brush ?? Brushes.Gray;

        private static void DispatchToUi(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            // Runs the action inline when already on the UI thread or when there is no dispatcher.
            // Otherwise BeginInvoke queues it, so the caller does not wait for it to run.
            if (dispatcher is not null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }
    }
}

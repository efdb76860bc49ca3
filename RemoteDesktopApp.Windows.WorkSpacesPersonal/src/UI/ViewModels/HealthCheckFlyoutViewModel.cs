/*
 * Runs a network health-check flyout. Opening it through Toggle sends a HealthCheckRequestMessage,
 * and messenger notifications for the start, each check's progress and the completion of a cycle
 * rebuild and update a list of row view models and a summary line. Progress and completion
 * handlers are appended to one task chain, so each row appears at least 400 ms after the one
 * before, and the completion step runs only after every queued row. A generation counter, bumped
 * by each start message, makes work queued for an earlier cycle return without touching the rows.
 * Row and summary changes are marshalled to the WPF dispatcher when called from another thread.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Messages;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Models;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;

public sealed partial class HealthCheckFlyoutViewModel :
    ObservableObject,
    IRecipient<HealthCheckStartedMessage>,
    IRecipient<HealthCheckProgressMessage>,
    IRecipient<HealthCheckCompletedMessage>
{
    /// <summary>
    /// Delay added before every progress row is shown. For example, three progress messages
    /// arriving together are applied about 400, 800 and 1200 ms later.
    /// </summary>
    private const int MinRowDisplayDelayMs = 400;

    private readonly IMessenger _messenger;
    private readonly ILocalizationManager _localization;
    private readonly HealthCheckIndicatorViewModel? _indicator;
    private readonly Amazon.CalmeNix.Metrics.IMetricsSink? _metricsSink;
    private string? _regionName;
    /// <summary>
    /// Tail of the display queue: each progress or completion message appends a continuation to it.
    /// A start message replaces it with a completed task so a new cycle does not wait behind old
    /// delays.
    /// </summary>
    private Task _displayChain = Task.CompletedTask;
    /// <summary>
    /// Read and written with Interlocked because queued continuations check it on thread-pool
    /// threads.
    /// </summary>
    private long _cycleGeneration;

    public ObservableCollection<HealthCheckRowViewModel> Rows { get; } = new();

    [ObservableProperty]
    private string _summaryText = string.Empty;

    [ObservableProperty]
    private bool _isSummaryVisible;

    [ObservableProperty]
    private bool _isOpen;

    public HealthCheckFlyoutViewModel(
        IMessenger messenger,
        ILocalizationManager localization,
        HealthCheckIndicatorViewModel? indicator = null,
        Amazon.CalmeNix.Metrics.IMetricsSink? metricsSink = null)
    {
        _messenger = messenger;
        _localization = localization;
        _indicator = indicator;
        _metricsSink = metricsSink;

        _messenger.Register<HealthCheckStartedMessage>(this);
        _messenger.Register<HealthCheckProgressMessage>(this);
        _messenger.Register<HealthCheckCompletedMessage>(this);
    }

    [RelayCommand]
    private void Toggle()
    {
        // Closing does not cancel queued work. Later continuations see IsOpen false and skip their
        // row updates.
        if (IsOpen)
        {
            IsOpen = false;
        }
        else
        {
            // Opening records a menu metric, shows the indicator as in progress and asks for a new
            // check run. Its results come back through the Receive handlers below.
            MenuClickMetrics.Emit(_metricsSink, "OpenHealthCheck");
            IsOpen = true;
            _indicator?.SetInProgress();
            _messenger.Send(new HealthCheckRequestMessage());
        }
    }

    [RelayCommand]
    private void Close() => IsOpen = false;

    void IRecipient<HealthCheckStartedMessage>.Receive(HealthCheckStartedMessage message)
    {
        _regionName = message.RegionName;
        // Old continuations still run, but the generation bump below makes them return without
        // acting.
        _displayChain = Task.CompletedTask;
        Interlocked.Increment(ref _cycleGeneration);

        DispatchToUi(() => ResetRows(message.IsMinimalMode, message.RegionName));
    }

    void IRecipient<HealthCheckProgressMessage>.Receive(HealthCheckProgressMessage message)
    {
        // Captured at receive time, so a start message arriving during the delay makes this update
        // stale.
        long generation = Interlocked.Read(ref _cycleGeneration);
        // The async lambda makes ContinueWith return a nested task. Unwrap makes the chain wait
        // for the inner delay, so the next link starts only after this row is shown.
        _displayChain = _displayChain.ContinueWith(
            async _ =>
            {
                await Task.Delay(MinRowDisplayDelayMs).ConfigureAwait(false);
                if (Interlocked.Read(ref _cycleGeneration) != generation)
                {
                    return;
                }
                // Updates that arrive while the flyout is closed are dropped, not kept for later.
                if (!IsOpen)
                {
                    return;
                }
                DispatchToUi(() =>
                {
                    UpdateRow(message);
                });
            },
            TaskScheduler.Default).Unwrap();
    }

    void IRecipient<HealthCheckCompletedMessage>.Receive(HealthCheckCompletedMessage message)
    {
        var result = message.Result;
        long generation = Interlocked.Read(ref _cycleGeneration);

        // The lambda has no delay and no awaits, so Unwrap is not needed. The summary follows
        // right after the last queued row.
        _displayChain = _displayChain.ContinueWith(
            _ =>
            {
                if (Interlocked.Read(ref _cycleGeneration) != generation)
                {
                    return;
                }
                if (!IsOpen)
                {
                    return;
                }
                DispatchToUi(() =>
                {
                    OnCompleted(result);
                });
            },
            TaskScheduler.Default);
    }

    private void ResetRows(bool isMinimalMode, string regionName)
    {
        // Row order matters. MarkNextPending promotes the first Pending row after a finished one,
        // so the checks must be added in the order they report.
        Rows.Clear();
        SummaryText = string.Empty;
        IsSummaryVisible = false;

        // The first check starts as InProgress. All the others wait as Pending.
        Rows.Add(new HealthCheckRowViewModel(
            HealthCheckName.OsNetwork,
            _localization.GetString("HEALTH_CHECK_ROW_NETWORK"))
        { Status = HealthCheckRowStatus.InProgress });

        Rows.Add(new HealthCheckRowViewModel(
            HealthCheckName.Internet,
            _localization.GetString("HEALTH_CHECK_ROW_INTERNET"))
        { Status = HealthCheckRowStatus.Pending });

        // Minimal mode shows only the network and internet rows, so OnCompleted finds no latency
        // row to fill.
        if (!isMinimalMode)
        {
            // A null region name gives an empty value in the formatted label.
            var serviceLabel = string.Format(_localization.GetString("HEALTH_CHECK_ROW_SERVICE"), regionName ?? string.Empty);
            Rows.Add(new HealthCheckRowViewModel(
                HealthCheckName.Broker,
                serviceLabel)
            { Status = HealthCheckRowStatus.Pending });

            Rows.Add(new HealthCheckRowViewModel(
                HealthCheckName.Tcp,
                _localization.GetString("HEALTH_CHECK_ROW_TCP"))
            { Status = HealthCheckRowStatus.Pending });

            Rows.Add(new HealthCheckRowViewModel(
                HealthCheckName.Udp,
                _localization.GetString("HEALTH_CHECK_ROW_UDP"))
            { Status = HealthCheckRowStatus.Pending });

            Rows.Add(new HealthCheckRowViewModel(
                HealthCheckName.Latency,
                _localization.GetString("HEALTH_CHECK_ROW_LATENCY"))
            { Status = HealthCheckRowStatus.Pending });
        }
    }

    private void UpdateRow(HealthCheckProgressMessage message)
    {
        var row = FindRow(message.CheckName);
        if (row == null) return;

        row.Status = message.Result.IsHealthy
            ? HealthCheckRowStatus.Success
            : HealthCheckRowStatus.Failed;
        row.InfoText = GetInfoText(message);

        // Moves the in-progress marker to the next waiting row.
        MarkNextPending(message.CheckName);
    }

    private void OnCompleted(HealthCheckCycleResult? result)
    {
        // A null result, or an empty list because no start message arrived, leaves the flyout
        // unchanged.
        if (result == null || Rows.Count == 0) return;

        var latencyRow = FindRow(HealthCheckName.Latency);
        if (latencyRow != null)
        {
            // The latency row is filled only here, from the cycle result. For example, 151 ms
            // gives Warning, 150 ms gives Success, and an unhealthy UDP check shows the timeout
            // text.
            if (result.UdpConnectivity.IsHealthy)
            {
                if (result.UdpRoundTripTimeMillis > 150)
                {
                    latencyRow.Status = HealthCheckRowStatus.Warning;
                    latencyRow.InfoText = $"{result.UdpRoundTripTimeMillis}ms";
                }
                else
                {
                    latencyRow.Status = HealthCheckRowStatus.Success;
                    latencyRow.InfoText = $"{result.UdpRoundTripTimeMillis}ms";
                }
            }
            else
            {
                latencyRow.Status = HealthCheckRowStatus.Failed;
                latencyRow.InfoText = _localization.GetString("HEALTH_CHECK_STATUS_TIMEOUT");
            }
        }

        SummaryText = BuildSummaryText(result);
        // The summary stays hidden if the localized string is empty.
        IsSummaryVisible = !string.IsNullOrEmpty(SummaryText);
    }

    private string BuildSummaryText(HealthCheckCycleResult result)
    {
        if (result.IsMinimalMode)
        {
            // A missing OS network status counts as failure (?? true). A missing internet result
            // does not, because the null comparison is false.
            bool osFailed = (result.OsNetworkStatus?.IsFailed ?? true)
                || result.OsNetworkStatus?.Level == NetworkConnectivityLevel.None
                || result.InternetConnectivity?.Status == CheckStatus.Unhealthy;
            return osFailed
                ? _localization.GetString("HEALTH_CHECK_SUMMARY_MINIMAL_FAILED")
                : _localization.GetString("HEALTH_CHECK_SUMMARY_MINIMAL_GOOD");
        }

        // Any of the five checks Unhealthy, or no OS connectivity, selects the failed summary.
        bool anyFailed = (result.OsNetworkStatus?.IsFailed ?? true)
            || result.OsNetworkStatus?.Level == NetworkConnectivityLevel.None
            || result.InternetConnectivity?.Status == CheckStatus.Unhealthy
            || result.BrokerPing?.Status == CheckStatus.Unhealthy
            || result.TcpConnectivity?.Status == CheckStatus.Unhealthy
            || result.UdpConnectivity?.Status == CheckStatus.Unhealthy;

        var regionPart = _regionName ?? string.Empty;
        if (anyFailed)
            return string.Format(_localization.GetString("HEALTH_CHECK_SUMMARY_FAILED"), regionPart);
        // The warning uses the same 150 ms threshold as the latency row, but only when no check
        // failed.
        if (result.UdpRoundTripTimeMillis > 150)
            return string.Format(_localization.GetString("HEALTH_CHECK_SUMMARY_WARNING"), regionPart);
        return string.Format(_localization.GetString("HEALTH_CHECK_SUMMARY_GOOD"), regionPart);
    }

    private string GetInfoText(HealthCheckProgressMessage message)
    {
        if (!message.Result.IsHealthy)
        {
            // Latency and any other name get an empty string here. Their text is set in
            // OnCompleted.
            return message.CheckName switch
            {
                HealthCheckName.OsNetwork => _localization.GetString("HEALTH_CHECK_STATUS_NOT_CONNECTED"),
                HealthCheckName.Internet => _localization.GetString("HEALTH_CHECK_STATUS_NOT_REACHABLE"),
                HealthCheckName.Broker => _localization.GetString("HEALTH_CHECK_STATUS_NOT_REACHABLE"),
                HealthCheckName.Tcp => _localization.GetString("HEALTH_CHECK_STATUS_BLOCKED"),
                HealthCheckName.Udp => _localization.GetString("HEALTH_CHECK_STATUS_BLOCKED"),
                _ => string.Empty
            };
        }

        return message.CheckName switch
        {
            HealthCheckName.OsNetwork => _localization.GetString("HEALTH_CHECK_STATUS_CONNECTED"),
            HealthCheckName.Internet => _localization.GetString("HEALTH_CHECK_STATUS_REACHABLE"),
            HealthCheckName.Broker => _localization.GetString("HEALTH_CHECK_STATUS_REACHABLE"),
            HealthCheckName.Tcp => _localization.GetString("HEALTH_CHECK_STATUS_OPEN"),
            HealthCheckName.Udp => _localization.GetString("HEALTH_CHECK_STATUS_OPEN"),
            _ => string.Empty
        };
    }

    /// <summary>
    /// Walks the rows in display order. After the completed check is found, it sets the first later
    /// Pending row to InProgress. For example, when Internet finishes in full mode, Broker becomes
    /// InProgress. An unknown check name changes nothing.
    /// </summary>
    private void MarkNextPending(HealthCheckName completedCheck)
    {
        bool found = false;
        foreach (var row in Rows)
        {
            if (row.CheckName == completedCheck)
            {
                found = true;
            }
            else
            if (found && row.Status == HealthCheckRowStatus.Pending)
            {
                row.Status = HealthCheckRowStatus.InProgress;
                break;
            }
        }
    }

    /// <summary>
    /// Linear search that returns the first row with the given name, or null if none matches.
    /// </summary>
    private HealthCheckRowViewModel? FindRow(HealthCheckName checkName)
    {
        foreach (var row in Rows)
        {
            if (row.CheckName == checkName) return row;
        }
        return null;
    }

    private static void DispatchToUi(Action action)
    {
        // If there is no current Application, or the caller is already on the dispatcher thread,
        // the action runs inline. Otherwise it is queued asynchronously with BeginInvoke, so it
        // runs after the caller returns.
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher != null && !dispatcher.CheckAccess())
        {
            dispatcher.BeginInvoke(action);
        }
        else
        {
            action();
        }
    }
}

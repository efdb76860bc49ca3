// Stand-in for the streaming SDK's WPF library (DcvWpf): the contracts the host implements and
// hands to the session. Only the members the program uses; no rendering, no protocol.
using System.Windows;

namespace DcvWpf;

public enum MetricUnit
{
    Count,
    Percent,
}

public enum MetricOutcome
{
    Success,
    Fault,
}

/// <summary>Where the session sends its metrics.</summary>
public interface ITelemetry
{
    void EmitCounter(string metricName, long value, IDictionary<string, string>? dimensions = null);
    void EmitGauge(string metricName, double value, MetricUnit unit, IDictionary<string, string>? dimensions = null);
    void EmitEvent(string metricName, MetricOutcome outcome, IDictionary<string, string>? dimensions = null);
    void EmitTimer(string metricName, long value, IDictionary<string, string>? dimensions = null);
    void SetStopWatch(string metricName);
    void ResetStopWatchAndEmit(string metricName, MetricOutcome outcome, IDictionary<string, string>? dimensions = null);
}

/// <summary>Told the name of each <see cref="SessionConfiguration"/> property the user changed in session.</summary>
public interface IConfigurationPersistenceManager
{
    void SaveSetting(string name);
}

/// <summary>The self-service actions a desktop may allow.</summary>
public enum WorkspaceSelfServiceAction
{
    Reboot,
    Rebuild,
    ModifyRunningModeProperties,
    ChangeComputeType,
    IncreaseVolumeSize,
}

/// <summary>
/// The in-session menu's commands. Each <c>showDialog</c> shows a window on behalf of the session
/// window; null lets the host show it itself.
/// </summary>
public interface IServiceCommands
{
    event Action<string>? ThemeChangeRequested;
    event Action<string>? LanguageChangeRequested;

    bool IsEndSessionAvailable { get; }
    Task EndSessionAsync();
    bool IsLogOutAvailable { get; }
    Task LogOutAsync();
    bool IsTerminateSessionAvailable { get; }
    Task TerminateSessionAsync();
    bool IsSelfServiceActionAllowed(WorkspaceSelfServiceAction action);
    Task ExecuteSelfServiceActionAsync(WorkspaceSelfServiceAction action, Action<Window>? showDialog = null);
    bool IsSettingsAvailable { get; }
    Task OpenSettingsAsync(Action<Window>? showDialog = null);
    bool IsSendLogsAvailable { get; }
    Task SendLogsAsync(Action<Window>? showDialog = null);
}

public interface IFeedbackPresenter
{
    void ShowFeedback(Action<Window>? showDialog = null);
    void CloseAllPopups();
}

public interface IWorkspaceInfoPresenter
{
    void ShowWorkspaceInfo(Action<Window>? showDialog = null);
    void CloseAllPopups();
}

public interface IAboutPresenter
{
    void ShowAbout(Action<Window>? showDialog = null);
    void CloseAllPopups();
}

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Messages;

/// <summary>
/// Payload of <see cref="SelfServiceDisconnectMessage"/>.
/// </summary>
public sealed class SelfServiceDisconnectInfo {
    /// <summary>
    /// Both fields default to empty strings, never null, when not set.
    /// </summary>
    public string ActionType { get; init; } = "";

    public string StatusMessage { get; init; } = "";
}

/*
 * Resolves a disconnect reason category to a pair of localization keys, one for the title and one
 * for the message, through a fixed lookup table. Any category the table lacks gets the shared
 * default pair.
 */
using System.Collections.Generic;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;

/// <summary>
/// Maps a <see cref="DisconnectReasonCategory"/> to the localized title and message
/// keys the Disconnected page renders. Categories without an entry fall back to
/// <see cref="Default"/> (DISCONNECTED_TITLE / DISCONNECTED_BODY).
/// </summary>
internal static class DisconnectedCategoryDescriptors
{
    /// <summary>
    /// Holds keys, not display text; the view model passes each key to the localization manager to
    /// get the string it shows.
    /// </summary>
    public sealed record Descriptor(string TitleKey, string MessageKey);

    /// <summary>
    /// The same instance is returned for unmapped categories and is also stored as the Generic
    /// entry, so Generic and any unknown value resolve to one object.
    /// </summary>
    public static readonly Descriptor Default = new("DISCONNECTED_TITLE", "DISCONNECTED_BODY");

    /// <summary>
    /// Most categories share the generic title key and differ only in message key; network, auth
    /// and update failures also get their own title key.
    /// </summary>
    private static readonly Dictionary<DisconnectReasonCategory, Descriptor> Map = new()
    {
        [DisconnectReasonCategory.Generic] = Default,
        [DisconnectReasonCategory.UserInitiated] = new("DISCONNECTED_TITLE", "DISCONNECTED_BODY"),
        [DisconnectReasonCategory.IdleTimeout] = new("DISCONNECTED_TITLE", "DISCONNECTED_IDLE_TIMEOUT_BODY"),
        [DisconnectReasonCategory.SessionTaken] = new("DISCONNECTED_TITLE", "DISCONNECTED_SESSION_TAKEN_BODY"),
        [DisconnectReasonCategory.NetworkError] = new("DISCONNECTED_NETWORK_TITLE", "DISCONNECTED_NETWORK_BODY"),
        [DisconnectReasonCategory.SessionTimeout] = new("DISCONNECTED_TITLE", "DISCONNECTED_SESSION_TIMEOUT_BODY"),
        [DisconnectReasonCategory.ScreenLock] = new("DISCONNECTED_TITLE", "DISCONNECTED_SCREEN_LOCK_BODY"),
        [DisconnectReasonCategory.AuthFailure] = new("DISCONNECTED_AUTH_TITLE", "DISCONNECTED_AUTH_BODY"),
        [DisconnectReasonCategory.AccountIssue] = new("DISCONNECTED_TITLE", "DISCONNECTED_ACCOUNT_ISSUE_BODY"),
        [DisconnectReasonCategory.UpdateRequired] = new("DISCONNECTED_UPDATE_TITLE", "DISCONNECTED_UPDATE_BODY"),
        [DisconnectReasonCategory.ServerInitiated] = new("DISCONNECTED_TITLE", "DISCONNECTED_SERVER_INITIATED_BODY"),
    };

    /// <summary>
    /// For example, NetworkError yields DISCONNECTED_NETWORK_TITLE and DISCONNECTED_NETWORK_BODY,
    /// while a value with no entry, such as an out-of-range integer cast to the enum, yields
    /// Default rather than throwing.
    /// </summary>
    public static Descriptor For(DisconnectReasonCategory category) =>
        Map.TryGetValue(category, out var d) ? d : Default;
}

/*
 * Turns a dictionary of session details, the current session ID and its start time into read-only
 * display values for a workspace info popup. The constructor first loads the localized labels. It
 * then copies each detail by a fixed key, maps the raw status to a colored brush, and builds a
 * recent-sessions list with the current session first, followed by entries parsed from a JSON
 * string. Details that are missing or empty become null. After construction only the labels
 * change, through RefreshLocalizedStrings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Windows.Media;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.InSession
{
    /// <summary>
    /// Typed display entry for a recent session item in the RecentSessions ListView.
    /// </summary>
    public class RecentSessionItem
    {
        /// <summary>
        /// Setters are internal, so only this assembly fills items; the list builder sets all three
        /// in an object initializer.
        /// </summary>
        public string FormattedDate { get; internal set; } = string.Empty;
        public string SessionId { get; internal set; } = string.Empty;
        public bool IsCurrent { get; internal set; }
    }

    /// <summary>
    /// ViewModel for the WorkspaceInfoPopup.
    /// Provides data-bindable properties and a pre-localized RecentSessions list
    /// (current session first, then historical sessions) for the popup's behind-face card.
    /// </summary>
    public class WorkspaceInfoPopupViewModel : ViewModelBase
    {
        // Data properties
        public string Username { get; }
        public string WorkspaceName { get; }
        public string WorkspaceId { get; }
        public string Status { get; }
        public Brush StatusColor { get; }
        public string RegistrationCode { get; }
        public string Region { get; }
        public string ComputeType { get; }
        public string IpAddress { get; }
        public string Protocol { get; }
        public string ClientDeviceId { get; }
        /// <summary>
        /// Holds at most one current entry, always first, followed by historical entries in JSON
        /// order.
        /// </summary>
        public IReadOnlyList<RecentSessionItem> RecentSessions { get; }

        // Localized string properties
        public string LabelUsername { get; private set; } = "";
        public string LabelWorkspaceName { get; private set; } = "";
        public string LabelStatus { get; private set; } = "";
        public string LabelRegistrationCode { get; private set; } = "";
        public string LabelWorkspaceId { get; private set; } = "";
        public string LabelIpAddress { get; private set; } = "";
        public string LabelRegion { get; private set; } = "";
        public string LabelComputeType { get; private set; } = "";
        public string LabelProtocol { get; private set; } = "";
        public string LabelClientDeviceId { get; private set; } = "";
        public string LabelRecentSessions { get; private set; } = "";
        public string LabelCopyAll { get; private set; } = "";
        public string LabelCurrentBadge { get; private set; } = "";

        // Circle fill colors (frozen once)
        private static readonly Brush HealthyBrush = CreateFrozenBrush(0x0E, 0x70, 0x0E);
        /// <summary>
        /// Shared frozen brushes for the two known status values; any other status falls back to
        /// gray.
        /// </summary>
        private static readonly Brush UnhealthyBrush = CreateFrozenBrush(0xC4, 0x2B, 0x1C);

        public WorkspaceInfoPopupViewModel(Dictionary<string, string> sessionInformation, string sessionId, DateTime sessionStartTime)
        {
            // Labels are loaded before the data; the notification raised here has no subscribers
            // yet.
            RefreshLocalizedStrings();

            Username = GetValue(sessionInformation, "Username");
            WorkspaceName = GetValue(sessionInformation, "WorkSpace Name");
            WorkspaceId = GetValue(sessionInformation, "WorkSpace ID");
            Status = GetValue(sessionInformation, "Status");
            // The color is chosen from the raw StatusRaw value, not the displayed Status text, so
            // it does not depend on how Status is worded.
            StatusColor = ResolveStatusColor(GetValue(sessionInformation, "StatusRaw"));
            RegistrationCode = GetValue(sessionInformation, "Registration Code");
            Region = GetValue(sessionInformation, "Region");
            ComputeType = GetValue(sessionInformation, "Compute Type");
            IpAddress = GetValue(sessionInformation, "WorkSpace IP Address");
            Protocol = GetValue(sessionInformation, "Protocol");
            ClientDeviceId = GetValue(sessionInformation, "Client Device ID");
            // sessionStartTime is formatted as given, so callers must pass it already in the time
            // zone to display.
            RecentSessions = BuildRecentSessionsList(sessionInformation, sessionId, sessionStartTime);
        }

        public void RefreshLocalizedStrings()
        {
            LabelUsername = LocalizationManager.Instance.GetString("WORKSPACE_INFO_USERNAME");
            LabelWorkspaceName = LocalizationManager.Instance.GetString("WORKSPACE_INFO_WORKSPACE_NAME");
            LabelStatus = LocalizationManager.Instance.GetString("WORKSPACE_INFO_STATUS");
            LabelRegistrationCode = LocalizationManager.Instance.GetString("WORKSPACE_INFO_REGISTRATION_CODE");
            LabelWorkspaceId = LocalizationManager.Instance.GetString("WORKSPACE_INFO_WORKSPACE_ID");
            LabelIpAddress = LocalizationManager.Instance.GetString("WORKSPACE_INFO_IP_ADDRESS");
            LabelRegion = LocalizationManager.Instance.GetString("WORKSPACE_INFO_REGION");
            LabelComputeType = LocalizationManager.Instance.GetString("WORKSPACE_INFO_COMPUTE_TYPE");
            LabelProtocol = LocalizationManager.Instance.GetString("WORKSPACE_INFO_PROTOCOL");
            LabelClientDeviceId = LocalizationManager.Instance.GetString("WORKSPACE_INFO_CLIENT_DEVICE_ID");
            LabelRecentSessions = LocalizationManager.Instance.GetString("WORKSPACE_INFO_RECENT_SESSIONS");
            LabelCopyAll = LocalizationManager.Instance.GetString("WORKSPACE_INFO_COPY_ALL");
            LabelCurrentBadge = LocalizationManager.Instance.GetString("WORKSPACE_INFO_CURRENT_BADGE");

            // Empty name: all bound labels re-read their values.
            OnPropertyChanged(string.Empty);
        }

        // ---- Helpers ----

        private static string GetValue(Dictionary<string, string> info, string key)
        {
            // A null dictionary, a missing key and an empty value all yield null, so bindings see
            // one "absent" state instead of a mix of null and empty strings.
            return info != null && info.TryGetValue(key, out var value) && !string.IsNullOrEmpty(value)
                ? value
                : null;
        }

        private static Brush CreateFrozenBrush(byte r, byte g, byte b)
        {
            var brush = new SolidColorBrush(Color.FromRgb(r, g, b));
            // Freezing makes the brush immutable, which lets one static instance be shared by
            // every view model and read from any thread.
            brush.Freeze();
            return brush;
        }

        private static Brush ResolveStatusColor(string status)
        {
            if (string.IsNullOrEmpty(status))
                return Brushes.Gray;

            // Matching is exact and case-sensitive: "WORKSPACE_STATE_HEALTHY" gives green, while a
            // lowercase variant or any other state gives gray.
            return status switch
            {
                "WORKSPACE_STATE_HEALTHY" => HealthyBrush,
                "WORKSPACE_STATE_UNHEALTHY" => UnhealthyBrush,
                _ => Brushes.Gray
            };
        }

        /// <summary>
        /// Builds the RecentSessions list: current session first (if non-empty),
        /// then historical sessions from the "Recent Sessions" JSON key.
        /// </summary>
        private static List<RecentSessionItem> BuildRecentSessionsList(Dictionary<string, string> info, string currentSessionId, DateTime sessionStartTime)
        {
            var list = new List<RecentSessionItem>();

            // Add current session first (if available)
            if (!string.IsNullOrEmpty(currentSessionId))
            {
                // Invariant culture fixes the output to a three-letter English month, a two-digit
                // day and 12-hour time with AM/PM, whatever the user's locale.
                list.Add(new RecentSessionItem
                {
                    FormattedDate = sessionStartTime.ToString("MMM dd, h:mm tt", CultureInfo.InvariantCulture),
                    SessionId = currentSessionId,
                    IsCurrent = true
                });
            }

            // Add historical recent sessions
            if (info != null && info.TryGetValue("Recent Sessions", out var recentSessionsValue)
                && !string.IsNullOrEmpty(recentSessionsValue))
            {
                // Any failure while parsing or reading entries is swallowed and entries already
                // added stay, so malformed JSON leaves just the current session.
                try
                {
                    // Property names must match SessionId and Timestamp exactly, because the
                    // default serializer options are case-sensitive; missing fields keep the DTO
                    // defaults of an empty ID and DateTime.MinValue.
                    var entries = JsonSerializer.Deserialize<List<SessionEntryDto>>(recentSessionsValue);
                    if (entries != null)
                    {
                        foreach (var entry in entries)
                        {
                            // Skip if this is the same session as the current one
                            if (entry.SessionId == currentSessionId)
                                continue;

                            list.Add(new RecentSessionItem
                            {
                                FormattedDate = entry.Timestamp.ToLocalTime().ToString("MMM dd, h:mm tt", CultureInfo.InvariantCulture),
                                SessionId = entry.SessionId,
                                IsCurrent = false
                            });
                        }
                    }
                }
                catch
                {
                    // Gracefully fall back to empty - current session (if any) is already in the list
                }
            }

            return list;
        }

        /// <summary>
        /// Private shape used only to deserialize each JSON array element.
        /// </summary>
        private class SessionEntryDto
        {
            public string SessionId { get; set; } = string.Empty;
            public DateTime Timestamp { get; set; }
        }
    }
}

/*
 * Shows and clears a Windows toast warning that an idle session will close, with localized text
 * giving the time left. Each toast is tagged with a single group name so that ClearIdleWarning can
 * remove it from notification history.
 */
using Amazon.CalmeNix;
using Microsoft.Toolkit.Uwp.Notifications;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using System;
using System.Globalization;
using Windows.UI.Notifications;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming
{
    internal static class SystemNotification
    {
        /// <summary>
        /// Used as both Tag and Group, so a new warning replaces an earlier one still showing, and
        /// ClearIdleWarning removes it by group.
        /// </summary>
        private const string IdleWarningGroup = "WorkSpaces.IdleWarning";

        public static void ShowIdleWarning(DateTime closureTimeUtc, ILogger logger)
        {
            try
            {
                var localization = LocalizationManager.Instance;
                // A closure time already in the past gives a negative span and falls into the
                // less-than-a-minute branch.
                var remaining = closureTimeUtc - DateTime.UtcNow;
                string minutePhrase;
                if (remaining < TimeSpan.FromMinutes(1))
                {
                    minutePhrase = localization.GetString("IDLE_TOAST_TIME_LESS_THAN_MINUTE");
                }
                else
                {
                    // Minutes are rounded down: 2 minutes 59 seconds shows as 2 and uses the
                    // plural format, while 1 minute 30 seconds gives 1 and the singular phrase.
                    int minutes = (int)Math.Floor(remaining.TotalMinutes);
                    minutePhrase = minutes == 1
                        ? localization.GetString("IDLE_TOAST_TIME_ONE_MINUTE")
                        : string.Format(CultureInfo.CurrentCulture, localization.GetString("IDLE_TOAST_TIME_MINUTES"), minutes);
                }
                string title = localization.GetString("IDLE_TOAST_TITLE");
                string body = string.Format(CultureInfo.CurrentCulture, localization.GetString("IDLE_TOAST_BODY"), minutePhrase);
                new ToastContentBuilder()
                    .AddText(title)
                    .AddText(body)
                    .Show(toast =>
                    {
                        toast.Tag = IdleWarningGroup;
                        toast.Group = IdleWarningGroup;
                    });
            }
            catch (Exception ex)
            {
                // Any failure while building or showing the toast is only logged, and not even
                // logged when no logger is given.
                logger?.Warning("[SystemNotification] Failed to show idle-warning toast: {Error}", ex.Message);
            }
        }

        public static void ClearIdleWarning()
        {
            try
            {
                // Failures, for example when no history can be reached, are swallowed so clearing
                // never throws to the caller.
                ToastNotificationManagerCompat.History.RemoveGroup(IdleWarningGroup);
            }
            catch
            {
                // no-op
            }
        }
    }
}
